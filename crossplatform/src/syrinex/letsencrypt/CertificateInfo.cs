/*
 * Plain data holder that the manager serializes to and from JSON with Newtonsoft, each property
 * wrapping its backing field.
 */
using System.Collections.Generic;

namespace syrinex.letsencrypt
{
    public class CertificateInfo
    {
        private string _domain;
        private string _orderLocation;
        private int _challengeTry;
        /// <summary>
        /// Null unless set; both places in the manager that build a fresh instance give it an empty
        /// list.
        /// </summary>
        private List<DnsInfo> _dnsObjects;

        public string Domain { get => _domain; set => _domain = value; }
        public string OrderLocation { get => _orderLocation; set => _orderLocation = value; }
        public int ChallengeTry { get => _challengeTry; set => _challengeTry = value; }
        public List<DnsInfo> DnsObjects { get => _dnsObjects; set => _dnsObjects = value; }
    }
}
