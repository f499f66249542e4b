namespace GarlaFen
{
    using System.Collections.Generic;

    /// <summary>
    /// The media names read from Variables.txt, keyed by their line number.
    /// </summary>
    public class clsCollection : Dictionary<int, string>
    {
    }
}
