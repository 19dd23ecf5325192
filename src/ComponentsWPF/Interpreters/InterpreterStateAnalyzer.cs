using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using Infrastructure.Base;

namespace ComponentsWPF.Interpreters
{
    /// <summary>
    /// Joins the listed channels into one value as the bus does, and shows each value by the name
    /// the state table gives it; values without a name are shown as numbers.
    /// </summary>
    public class InterpreterStateAnalyzer : InterpreterBus
    {
        public InterpreterStateAnalyzer(int mxchns)
            : base(mxchns)
        {
            States = new Dictionary<uint, string>();
        }

        /// <summary>
        /// State value to state name.
        /// </summary>
        public Dictionary<uint, string> States { get; set; }

        public override InterpreterType GetInterpreterType()
        {
            return InterpreterType.itStateAnalyzer;
        }

        public override int RunConfiguration(ViewModelCoordinatorBase crd, int itemnumber, object DigitalChannelList, object ilist, object inactiveilist, object dchannel)
        {
            // The coordinator is set only while the dialog's view model is constructed.
            ViewModelBase.CurrentCoordinator = crd;
            ComponentsWPF.Device.ViewModels.InterpreterStateAnalyzerViewModel vm = new Device.ViewModels.InterpreterStateAnalyzerViewModel();
            ViewModelBase.CurrentCoordinator = null;

            return vm.RunDialog(this, itemnumber, DigitalChannelList, ilist, inactiveilist, dchannel);
        }

        public override void SetDefaults(OptionBag bag, int pin)
        {
            base.SetDefaults(bag, pin);
            bag.SetOption(OptionNameVersion("StateAnalyzerValues"), pin, new uint[0]);
            bag.SetOption(OptionNameVersion("StateAnalyzerNames"), pin, new string[0]);
        }

        public override void ReadOptions(OptionBag bag, int pin)
        {
            base.ReadOptions(bag, pin);
            uint[] values = (uint[])bag.GetOption(OptionNameVersion("StateAnalyzerValues"), pin);
            string[] names = (string[])bag.GetOption(OptionNameVersion("StateAnalyzerNames"), pin);
            States = new Dictionary<uint, string>();
            for (int i = 0; i < values.Length; i++)
                States[values[i]] = names[i];
        }

        public override void WriteOptions(OptionBag bag, int pin)
        {
            base.WriteOptions(bag, pin);
            bag.SetOption(OptionNameVersion("StateAnalyzerValues"), pin, States.Keys.ToArray());
            bag.SetOption(OptionNameVersion("StateAnalyzerNames"), pin, States.Values.ToArray());
        }

        protected override string FormattedValue(uint val)
        {
            // A table row left without a name shows the number too.
            string name;
            if (States.TryGetValue(val, out name) && !string.IsNullOrEmpty(name))
                return name;
            return base.FormattedValue(val);
        }
    }
}
