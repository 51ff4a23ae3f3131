namespace SchLibGenerationTool.Model
{
    /// <summary>
    /// The first value is the default style.
    /// </summary>
    public enum PinLayoutStyles
    {
        DualInLine,
        Quad,
        Connector,
        ConnectorZigzag,
        Manual
    }
}
