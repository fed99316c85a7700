/// <summary>
/// String-backed set of named input actions: the private constructor means instances come only from
/// the static properties, and ToString returns the stored name.
/// </summary>
public class InputEventType {
    private InputEventType(string value) {
        Value = value;
    }
    
    public string Value { get; private set; }
    
    /// <summary>
    /// Each getter builds a new instance per access and no equality override exists, so two Select
    /// results are different references; compare Value, not the objects.
    /// </summary>
    public static InputEventType Select { get { return new("Select"); } }
    public static InputEventType CreateFly { get { return new("CreateFly"); } }
    public static InputEventType Back { get { return new("Back"); } }
    public static InputEventType Jump { get { return new("Jump"); } }
    public static InputEventType Tongue { get { return new("Tongue"); } }
    public static InputEventType Croak { get { return new("Croak"); } }
    public static InputEventType Scream { get { return new("Scream"); } }
    
    public static InputEventType Tank1 { get { return new("Tank1"); } }
    public static InputEventType Tank2 { get { return new("Tank2"); } }
    public static InputEventType Tank3 { get { return new("Tank3"); } }
    public static InputEventType Tank4 { get { return new("Tank4"); } }

    public static InputEventType Temp1 { get { return new("Temp1"); } }

    public override string ToString() {
        return Value;
    }
}
