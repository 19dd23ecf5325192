/*
 * Declares a session file that loads Measure lists with an IHardware and saves them, exposing
 * header fields plus settable Description and IsDirty.
 */
using System.Collections.Generic;
using Infrastructure.Calculations;
using Infrastructure.Interfaces;

namespace Infrastructure.Interfaces
{
    public interface ISessionFileHandle
	{
		IList<Measure> Load(IHardware hardware);
		void Save(IList<Measure> history);
		string Name { get; }
		uint MeasurementsNumber { get; }
		string Date { get; }
		string Time { get; }
		string Device { get; }
        int DevMode { get; }
        string Description { get; set; }
		bool IsDirty { get; set; }
     }
}
