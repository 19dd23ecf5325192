using System.Windows.Controls;

namespace ComponentsWPF.Device.Views
{
	public partial class SignalFftView : UserControl
	{
		/// <summary>
		/// Only loads the XAML layout; all graphs, cursors and scroll bars are filled later by
		/// other code.
		/// </summary>
		public SignalFftView()
		{
			// инициализация длжна быть вставлена в конец выполнения КОНСТРУКТОРА !
			InitializeComponent();
		}

	}
}
