namespace NStorage {
	using System.Collections.Concurrent;

	/// <summary>
	/// Defines behaviour of the storage
	/// </summary>
	public class StoreOptions {

		/// <summary>
		/// If true uses ObjectType included within data block
		/// </summary>				
		public bool UseTypeBlock  { get; set; }

		/// <summary>
		/// Default value of options 
		/// </summary>
		public static StoreOptions Default() {return new StoreOptions () { UseTypeBlock = false};}
	}
  
  /// <summary>FileStoreOptions extends StoreOptions with options specific for FileStorage</summary>
  public class FileStoreOptions:StoreOptions {
    /// <summary>if true uses objects out-of-file-system to store stream data</summary>
    public bool ExternalStreams {get; set;}
    /// <summary>if true uses objects out-of-file-system to store array data</summary>
    public bool ExternalArrays {get; set;}
    /// <summary>Minimal length of arrays to be stored as external objects</summary>
    public long InternalArrayLength {get;set;}

    /// <summary>
    /// File defaults differ from StoreOptions.Default: the type block is on and streams go
    /// external, while ExternalArrays is off, so the 100-element threshold is set but left unused
    /// by default.
    /// </summary>
    public static FileStoreOptions DefaultFile() {
      return new FileStoreOptions () { 
        UseTypeBlock = true,
        ExternalStreams = true,
        ExternalArrays = false,
        InternalArrayLength = 100
        };
      }
    }

}
