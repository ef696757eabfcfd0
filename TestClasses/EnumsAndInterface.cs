/*
 * Declares two enumerations and an interface with int, read-only double and string properties.
 */
namespace TestClasses
{
    public enum Enumerated { Zero, One, Two, Three, Last };

    public enum GeneralEnum { geZeroValue, geOneValue, geTwoValue, geLastValue };

    public interface IInterface
    {
        int IntValue { get; set; }
        double DoubleValue { get; }
        string StringValue { get; set; }
    }
}
