/*
 * Enumerations shared by the controls: axis indices, LSC variants and the display styles that
 * RegisterValueBox switches on.
 */
using System;

namespace NorbeVel.Controls.ValueTypes
{
    public enum Axis
    {
        X = 0,
        Y = 1,
        Z = 2
    }

    public enum LscVariant : uint
    {
        Common = 0,
        Lsc80,
        Lsc,
        Ligi,
        LigiCom
    }

    

    /// <summary>
    /// Members without a case in RegisterValueBox.FormatValue, such as Double1000 or Auto, fall to
    /// its default and display as empty text.
    /// </summary>
    public enum FormatTypes
    {
        Decimal,
        SignedDecimal,
        Hexadecimal,
        Letterrs,
        Date,
        HexDecMix,
        Double10,
        Double100,
        Double1000,
        Speed,
        Decimal100,

        Post,
        Supervisor,
        Interlock,
        Reset,
        SerialNum,

        Auto
    }
}
