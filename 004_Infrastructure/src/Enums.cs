namespace Infrastructure
{
    /// <summary>
    /// ztNone is 0, so zoom is off by default.
    /// </summary>
    public enum ZoomType
    {
        /// <summary>Zoom off</summary>
        ztNone,
        /// <summary>Breadcrumbs - unzoom all</summary>
        ztAll,
        /// <summary>Zoom in</summary>
        ztIn,
        /// <summary>Zoom out</summary>
        ztOut,
        /// <summary>Zoom in only OX, OY</summary>
        ztInXY,
        /// <summary>Area search</summary>
        ztArea
    }

    /// <summary>
    /// sttAT and sttT are the variants that carry a time axis.
    /// </summary>
    public enum SensorTypeType
    {
        sttA, // Arbitr
        sttV, // Velocity
        sttS, // Speed
        sttAT, // Arbitr with time axes
        sttT // Tachomertr with Time axes
    }

    /// <summary>
    /// A drag goes through Start, then Continue, then Stop, and returns to None when idle.
    /// </summary>
    public enum TriggerDragModeType
    {
        tdmtNone,
        tdmtStart,
        tdmtContinue,
        tdmtStop
    }
}
