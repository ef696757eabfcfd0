namespace NStorage {
    using System.IO;

  /// <summary>SimpleStructuredDataRecord is base class for DataRecords who has exactly one nested data record accessible through 'record' protected member</summary>
  public abstract class SimpleStructuredDataRecord:StructuredDataRecord {
    /// <summary>nested subrecord</summary>
    protected DataRecord record;

    protected override void WriteData(StreamWriter target) {
      // With no nested record, nothing is written between the begin and end lines.
      if(record != null) {record.Write(target);}
      }


    public SimpleStructuredDataRecord(DataRecord r)
      :base() { record = r; }

    }



  /// <summary>MemberDataRecord is a base class for classes which stores data records binded to fields or properties of ObjectDataRecord</summary>
  public abstract class MemberDataRecord:SimpleStructuredDataRecord {
    /// <summary>name of the member</summary>
    protected string memberName;
    /// <summary>type of the member</summary>
    protected BaseTypeRecord typeData;

    /// <summary>Returns member ID</summary>
    protected abstract string GetMemberID();

    /// <summary>Returns member name</summary>
    protected virtual string GetMemberName() { return memberName; }


    /// <summary>
    /// Writes "ID name:" and the type record on one line, then a line holding only "/" to open the
    /// member body. EndWrite closes it with a line holding only "\". Readers rely on this bracket
    /// pair to skip a member.
    /// </summary>
    protected override void BeginWrite(StreamWriter target) {
      target.Write(GetMemberID() + ' ' + GetMemberName() + ':');
      typeData.Write(target);
      target.WriteLine();
      target.WriteLine('/');
      } // of BeginWrite()

    protected override void EndWrite(StreamWriter target) {
      target.WriteLine('\\');
      }


    /// <summary>
    /// The value record becomes the single nested record written between the member brackets.
    /// </summary>
    public MemberDataRecord(string name,BaseTypeRecord type,MemberValueDataRecord r)
      :base(r){
      memberName = name;
      typeData = type;
      }
    }



  /// <summary>FieldDataRecord stores data binded to field</summary>
  public class FieldDataRecord:MemberDataRecord {
    protected override string GetMemberID() {
      return "DATA";
      }
    /// <summary>Constructor</summary>
    public FieldDataRecord(string name,BaseTypeRecord type,MemberValueDataRecord r)
      :base(name,type,r) {}
    }



  /// <summary>PropertyDataRecord stores data binded to property</summary>
  public class PropertyDataRecord:MemberDataRecord {
    protected override string GetMemberID() {
      return "PROPERTY";
      }
    /// <summary>Constructor</summary>
    public PropertyDataRecord(string name,BaseTypeRecord type,MemberValueDataRecord r)
      :base(name,type,r) {}
    }



  /// <summary>SimplePropertyDataRecord is simple name-value pair</summary>
  public class SimplePropertyDataRecord:DataRecord {
    protected string propertyName;
    protected string propertyValue;

    public override void Write(StreamWriter target) {
      // A record without a name writes nothing at all. A null value writes "name=" with nothing
      // after it.
      if (!string.IsNullOrEmpty(propertyName)) {target.WriteLine(propertyName + '=' + propertyValue);}
      }

    public string Name {get {return propertyName;}}
    public string Value {get {return propertyValue;}}

    public SimplePropertyDataRecord(string name,string value) {
      propertyName = name; propertyValue = value;
      }
    } // of class SimplePropertyDataRecord

  }
