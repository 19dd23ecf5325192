using Infrastructure.Base;
using Infrastructure.Interfaces;
using CommonServiceLocator;

namespace LogicDAQ.ViewModels
{
    /// <summary>
    /// Класс модели представления (ViewModel) для модуля LogicDAQModule
    /// </summary>
    /// <created>2013.05.09</created>
    /// <changed>2013.05.09</changed>
	internal class LogicDAQViewModel : ViewModelBase
	{
        /// <summary>
        /// Константа с номером панели вкладки для главного (стартового) окна модуля
        /// </summary>
        internal const int SignalTabPanelNumber = 0x00;

        /// <summary>
        /// Константа с номером панели вкладки для окна Спектрального анализатора модуля
        /// </summary>
        internal const int FftTabPanelNumber = 0x64;

        /// <summary>
        /// Константа с номером панели вкладки для окна Генератора шаблонов модуля
        /// </summary>
        internal const int PGTabPanelNumber = 0x01;

        /// <summary>
        /// Константа с номером панели вкладки для окна Установок модуля
        /// </summary>
        internal const int OptionsTabPanelNumber = 0x02;

        /// <summary>
        /// Поле для хранения интерфейса, ассоциированного с данной моделью (DeviceModule)
        /// </summary>
		private readonly IDeviceModule devicemodule;

        /// <summary>
        /// Поле для хранения заголовка модуля
        /// </summary>
	    private string _headercontent;

        /// <summary>
        /// Поле для хранения номера панели текущей вкладки
        /// </summary>
	    private int _currenttabpanel;

        /// <summary>
        /// Поле для хранения состояния доступности включения FFT (возможности быть включенным, если включён лог. анализатор)
        /// </summary>
	    private bool _logfftdisable;

        /// <summary>
        /// Поле для хранения состояния доступности включения FFT (возможности включения)
        /// </summary>
	    private bool _isfftenabled;

        /// <summary>
        /// Поле для хранения состояния доступности включения PG (возможности включения)
        /// </summary>
        private bool _ispgenabled;

        /// <summary>
        /// Поле для хранения флага используемости FFT в текущей конфигурации (False - недоступно ни при каких обстоятельствах)
        /// </summary>
        private bool FFTInUse;

        /// <summary>
        /// Поле для хранения флага используемости PG в текущей конфигурации (False - недоступно ни при каких обстоятельствах)
        /// </summary>
        private bool PGInUse;

		/// <summary>
        /// Конструктор. 
		/// </summary>
		/// <param name="tg">Номер вкладки данной модели представления ViewModel (фактически - табId данного окна (в главном окне DAQ))
        /// </param> 
        /// <created>2013.05.09</created>
        /// <changed>2013.05.09</changed>
        public LogicDAQViewModel(int tg)
            : base(tg)
        {
            // The instance comes from the service locator, so a LogicDAQModule must be registered
            // before this view model is built, or construction fails here.
            this.devicemodule = ServiceLocator.Current.GetInstance<LogicDAQModule>();

            // The header is read once here; later changes to the module name are not picked up.
            this.HeaderContent = this.devicemodule.GetModuleName(); // Устанавливается заголовок из интерфейса для данного модуля
            // The constructor starts with FFT available; a later InitFromMeasure or InitDeviceMode
            // call can turn it off.
            this.IsFftEnabled = true; // По умолчанию FFT активировано 
            this.FFTInUse = true; // И постольку флаг использования FFT в текущей конфигурации также активирован
        }

        /// <summary>
        /// Свойство заголовка. Хранят и устанавливают заголовок данного модуля
        /// </summary>
        /// <created>05.04.2013</created>
        /// <changed>09.05.2013</changed>
		public string HeaderContent
		{
			get
			{
				return this._headercontent;
			}
			set
			{
				if (this._headercontent != value)
				{
					this._headercontent = value;
					RaisePropertyChanged("HeaderContent");
				}
			}
		}

        /// <summary>
        /// Свойство текущей вкладки панели модуля. При обновлении (записи) данного свойства вызывается 
        /// обновление координатора (контроллера) вызовом метода OnTabPanelChanged со старым и новым номерами вкладки
        /// </summary>
        /// <created>05.04.2013</created>
        /// <changed>12.06.2013</changed>
		public int CurrentTabPanel
		{
			get
			{
				return this._currenttabpanel;
            }
			set
			{
				// The check also keeps the coordinator from being notified when the same tab is
				// set again.
				if (this._currenttabpanel != value) // Изменение свойства сработает только при смене номера вкладки
				{
					int oldTab = this._currenttabpanel; // Запоминаем старое значение свойства
                    this._currenttabpanel = value; // Обновляем на новое значение
					RaisePropertyChanged("CurrentTabPanel"); // Уведомляем об изменении свойства
					// The coordinator gets the old and new tab numbers after the field is updated
					// and listeners are notified, so it sees the new CurrentTabPanel value when it
					// runs.
					this.Coordinator.OnTabPanelChanged(oldTab, this._currenttabpanel);
				}
			}
		}

		/// <summary>
		/// Свойство состояния доступности включения лог. блока анализа на FFT.
		/// </summary>
		public bool LogFFTDisable
		{
			get
			{
				return this._logfftdisable;
			}
			set
			{
				if (this._logfftdisable != value)
				{
					this._logfftdisable = value;
					RaisePropertyChanged("LogFFTDisable");
				}
			}
		}

		/// <summary>
		/// Свойство состояния возможности включения Fft
		/// </summary>
		public bool IsFftEnabled
		{
			get
			{
				return this._isfftenabled;
			}
			set
			{
				if (this._isfftenabled != value)
				{
					this._isfftenabled = value;
					RaisePropertyChanged("IsFftEnabled");
					// Чтобы не оставить пустых страниц, о которых пользователь не узнал бы, оказавшись на них, 
					// придётся сдвигать вкладки, когда одна из вкладок становится недоступна:
					// при невозможности Fft анализа и положении панели на вкладке Fft — переходим на главную вкладку
					if (!this.IsFftEnabled && (this.CurrentTabPanel == LogicDAQViewModel.FftTabPanelNumber))
					{
						this.CurrentTabPanel = LogicDAQViewModel.SignalTabPanelNumber;
					}
				}
			}
		}

		/// <summary>
		/// Свойство состояния возможности включения PG
		/// </summary>
		/// <created>04.07.2013</created>
		/// <changed>04.07.2013</changed>
		public bool IsPGEnabled
		{
			get
			{
				return this._ispgenabled;
			}
			set
			{
				if (this._ispgenabled != value)
				{
					this._ispgenabled = value;
					RaisePropertyChanged("IsPGEnabled");
					// Чтобы не оставить пустых страниц, о которых пользователь не узнал бы, оказавшись на них, 
					// придётся сдвигать вкладки, когда одна из вкладок становится недоступна:
					// при невозможности PG и положении панели на соответствующей вкладке — переходим на главную вкладку
					if (!this.IsPGEnabled && (this.CurrentTabPanel == LogicDAQViewModel.PGTabPanelNumber))
					{
						this.CurrentTabPanel = LogicDAQViewModel.SignalTabPanelNumber;
					}
				}
			}
		}

        /// <summary>
        /// Инициализируем доступности вкладок в представлении из параметров полученной конфигурации измерения (информации от аппаратной части об устройстве)
        /// </summary>
        /// <param name="msr">Объект <see cref="Infrastructure.Calculations.Measure"/>, содержащий загружаемую конфигурацию измерения</param> 
        /// <created>12.06.2013</created>
        /// <changed>21.06.2013</changed>
        public void InitFromMeasure(Infrastructure.Calculations.Measure msr)
        {
            // A null measure leaves all tab availability as it was.
            if (msr == null)
            {
                return; // При ошибке не задействуем ничего
            }
            // All three conditions must hold: FFT allowed by the mode, not blocked through
            // LogFFTDisable, and at least one analog channel. With zero analog channels the
            // spectrum tab is disabled.
            this.IsFftEnabled = this.FFTInUse && !this.LogFFTDisable && msr.AnalogChannelsCount > 0; // Устанавливаем доступность Fft по наличию анал. кан.
            // The IsFftEnabled setter already moves off the spectrum tab, but only when the value
            // changes; this check also covers the case where it was already false while the
            // spectrum tab is open.
            if (!this.IsFftEnabled && (this.CurrentTabPanel == LogicDAQViewModel.FftTabPanelNumber)) // При невозможности Fft анализа и положении на вкладке Fft — переходим на главную вкладку
                this.CurrentTabPanel = LogicDAQViewModel.SignalTabPanelNumber;
        }

        /// <summary>
        /// Инициализация доступности вкладок в представлении в соответствии с текущим режимом (параметром режима устройства)
        /// </summary>
        /// <param name="dmt">Режим устройства - влияет на уровень доступности тех или иных вкладок панели модуля</param> 
        /// <created>04.07.2013</created>
        /// <changed>04.07.2013</changed>
        public void InitDeviceMode(Infrastructure.DeviceModeType dmt)
        {
            // FFTInUse is cleared for every mode and nothing shown sets it back, so after this
            // call IsFftEnabled stays false, including on later InitFromMeasure calls.
            this.FFTInUse = false; // FFT не доступен ни в каком режиме
            // The result is always false here because FFTInUse was just cleared; LogFFTDisable has
            // no effect on it.
            this.IsFftEnabled = this.FFTInUse && !this.LogFFTDisable; // Устанавливаем соответствующий флаг

            // Needed for the same reason as in InitFromMeasure: the setter only redirects when the
            // value changes.
            if (!this.IsFftEnabled && (this.CurrentTabPanel == LogicDAQViewModel.FftTabPanelNumber)) // При невозможности показа Fft анализа и положении на вкладке Fft — переходим на главную вкладку
                this.CurrentTabPanel = LogicDAQViewModel.SignalTabPanelNumber;

            // Обработка вкладки PG:
            this.PGInUse = (dmt == Infrastructure.DeviceModeType.dmtAdvancedAx0PGx16Dx16Rx1) || (dmt == Infrastructure.DeviceModeType.dmtAdvancedAx0PGx32Dx0Rx1); // Устанавливаем доступность PG по типу режима
            // Assigning through the property rather than the field lets the setter notify the view
            // and move off the pattern generator tab when it becomes unavailable.
            this.IsPGEnabled = this.PGInUse;
        }
    }
}
