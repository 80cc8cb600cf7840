/*
 * Returns a dictionary mapping HTTP header names to values.
 */
using System.Collections.Generic;

namespace _Rainier.Scripts.Network
{
    public interface IHttpHeaderProvider
    {
        public Dictionary<string, string> GetHeaders();
    }
}
