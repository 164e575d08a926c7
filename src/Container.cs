using System;

namespace torneTec.EIF.Container
{
    /// <summary>
    /// Flag store that the typed engine hands through every GetValue, SetValue, Read and Write.
    /// </summary>
    public class Container
    {
    }
}
