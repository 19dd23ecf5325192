using System.ComponentModel;

namespace ComponentsWPF.Interpreters
{
    /// <summary>
    /// One row of the state analyzer's table: a state value and its name. The parameterless
    /// constructor lets the table add new rows.
    /// </summary>
    public class StateDefinition : INotifyPropertyChanged
    {
        private uint _statevalue;
        private string _statedescription;

        public StateDefinition()
        {
        }

        public StateDefinition(uint value, string descr)
        {
            _statevalue = value;
            _statedescription = descr;
        }

        public uint StateValue
        {
            get { return _statevalue; }
            set { if (_statevalue != value) { _statevalue = value; RaisePropertyChanged("StateValue"); } }
        }

        public string StateDescription
        {
            get { return _statedescription; }
            set { if (_statedescription != value) { _statedescription = value; RaisePropertyChanged("StateDescription"); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
