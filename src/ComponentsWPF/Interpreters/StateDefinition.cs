namespace ComponentsWPF.Interpreters
{
    /// <summary>
    /// One row of the state analyzer's table: a state value and its name. The parameterless
    /// constructor lets the table add new rows.
    /// </summary>
    public class StateDefinition
    {
        public StateDefinition()
        {
        }

        public StateDefinition(uint value, string descr)
        {
            StateValue = value;
            StateDescription = descr;
        }

        public uint StateValue { get; set; }

        public string StateDescription { get; set; }
    }
}
