// Stand-in for the shared logic library: the player's signed consent contracts, kept by the in-process server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SharedLogicUtils.DataTypes.Consent
{
    public class ConsentData
    {
        public string contractId;
        public bool signed;
        public string signDate;
    }

    public static class Consent
    {
        private static List<ConsentData> stored => StandInServer.LocalServer.Instance.Consents;

        public static Task<List<ConsentData>> GetConsentAsync(Action<ErrorResponse> onError)
        {
            lock (stored)
            {
                return Task.FromResult(stored.Select(Copy).ToList());
            }
        }

        public static Task<bool> SetConsentAsync(List<ConsentData> consent, Action<ErrorResponse> onError)
        {
            lock (stored)
            {
                foreach (var data in consent)
                {
                    stored.RemoveAll(c => c.contractId == data.contractId);
                    stored.Add(Copy(data));
                }
            }
            return Task.FromResult(true);
        }

        private static ConsentData Copy(ConsentData c) => new ConsentData { contractId = c.contractId, signed = c.signed, signDate = c.signDate };
    }
}
