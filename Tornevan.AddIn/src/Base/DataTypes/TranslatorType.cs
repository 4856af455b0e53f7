namespace Tornevan.AddIn.Base.DataTypes
{
    /// <summary>
    /// The CNC dialect a program is converted from. SwAddin.translator_type holds one of these as
    /// an int, or -1 when none is chosen.
    /// </summary>
    public enum TranslatorType
    {
        iTNC,
        Hypermill18,
        FANUC
    }
}
