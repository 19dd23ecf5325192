/*
 * Enums for rotor balancing and vibration work: mounting place, measurement stage, disbalance
 * units, rotor classes, rotor type, and vibration and speed units. Two of them, RotorDisbalance
 * and RotorClass, tag each member with a display label and a number through CustomDoubleEnum.
 */
using System;

namespace Infrastructure.Calculations.Enums
{
    #region Place Type
    public enum PlaceType
    {
        Light,
        Heavy
    }
    #endregion

    #region Measurement Type
    public enum MeasurementTypeEnum
    {
        /// <summary>
        /// Undefined is -1, so default(MeasurementTypeEnum), which is 0, gives Mesurement rather
        /// than Undefined.
        /// </summary>
        Undefined = -1,
        Mesurement = 0,
        Result = 1,
        Tunning = 2,
    }
    #endregion

    #region RotorDisbalance
    public enum RotorDisbalance
    {
        /// <summary>
        /// g*mm carries factor 1 and kg*m carries 0.000001, so 2000 g*mm times 0.000001 gives 0.002
        /// kg*m.
        /// </summary>
        [Infrastructure.ExternalHelpers.Attributes.CustomDoubleEnum("g*mm", 1)]
        gmm = 0,

        [Infrastructure.ExternalHelpers.Attributes.CustomDoubleEnum("kg*m", 0.000001)] // coefficient for converting g*mm to kg*m
        kgm = 1,
    }
    #endregion

    #region RotorClass
    public enum RotorClass
    {
        /// <summary>
        /// The member values rise from 0 to 10 as the attribute numbers fall from 4000 to 0.4. The
        /// label keeps the decimal point that the member name replaces with an underscore, as in
        /// G6_3 and "G6.3".
        /// </summary>
        [Infrastructure.ExternalHelpers.Attributes.CustomDoubleEnum("G4000", 4000)]
        G4000 = 0,

        [Infrastructure.ExternalHelpers.Attributes.CustomDoubleEnum("G1600", 1600)]
        G1600 = 1,

        [Infrastructure.ExternalHelpers.Attributes.CustomDoubleEnum("G630", 630)]
        G630 = 2,

        [Infrastructure.ExternalHelpers.Attributes.CustomDoubleEnum("G250", 250)]
        G250 = 3,

        [Infrastructure.ExternalHelpers.Attributes.CustomDoubleEnum("G100", 100)]
        G100 = 4,

        [Infrastructure.ExternalHelpers.Attributes.CustomDoubleEnum("G40", 40)]
        G40 = 5,

        [Infrastructure.ExternalHelpers.Attributes.CustomDoubleEnum("G16", 16)]
        G16 = 6,

        [Infrastructure.ExternalHelpers.Attributes.CustomDoubleEnum("G6.3", 6.3)]
        G6_3 = 7,

        [Infrastructure.ExternalHelpers.Attributes.CustomDoubleEnum("G2.5", 2.5)]
        G2_5 = 8,

        [Infrastructure.ExternalHelpers.Attributes.CustomDoubleEnum("G1", 1)]
        G1 = 9,

        [Infrastructure.ExternalHelpers.Attributes.CustomDoubleEnum("G0.4", 0.4)]
        G0_4 = 10,
    }
    #endregion

    #region Rotor Type
    public enum RotorType
    {
        /// <summary>
        /// RotorUnknown is 0 and so is the default value; the other members follow as 1 to 4.
        /// </summary>
        RotorUnknown = 0,
        RotorA,
        RotorB,
        Rotor1P,
        Rotor2P
    }
    #endregion

    #region Vibration units
    public enum UnitsVibration
    {
        Voltage, // V
        Acceleration, // g
        Velocity, // mm/s
        Displacement // um
    }
    #endregion

    #region Speed units
    public enum UnitsSpeed
    {
        Hz,
        Rpm
    }
    #endregion
}
