/*
 * Holds eight independent values in a mutable object; each property reads or writes its own
 * backing field unchanged, with no validation.
 */
namespace syrinex.letsencrypt
{
	public class DnsInfo
	{
		/// <summary>
		/// The six string fields start null until set, so a fresh instance returns null from each.
		/// </summary>
		private string _dnsName;

		private string _challengeLocation;

		private string _challengeToken;

		private string _challengeType;

		private string _challengeStatus;

		private string _dnsTxtRecord;

		/// <summary>
		/// Starts at 0, so an unset id reads as 0.
		/// </summary>
		private int _idDns;

		private bool _checked;

		public string DnsName
		{
			get
			{
				return _dnsName;
			}
			set
			{
				_dnsName = value;
			}
		}

		public string ChallengeLocation
		{
			get
			{
				return _challengeLocation;
			}
			set
			{
				_challengeLocation = value;
			}
		}

		public string ChallengeToken
		{
			get
			{
				return _challengeToken;
			}
			set
			{
				_challengeToken = value;
			}
		}

		public string ChallengeType
		{
			get
			{
				return _challengeType;
			}
			set
			{
				_challengeType = value;
			}
		}

		public string ChallengeStatus
		{
			get
			{
				return _challengeStatus;
			}
			set
			{
				_challengeStatus = value;
			}
		}

		public string DnsTxtRecord
		{
			get
			{
				return _dnsTxtRecord;
			}
			set
			{
				_dnsTxtRecord = value;
			}
		}

		public int IdDns
		{
			get
			{
				return _idDns;
			}
			set
			{
				_idDns = value;
			}
		}

		/// <summary>
		/// Starts false; only an outside caller changes it.
		/// </summary>
		public bool Checked
		{
			get
			{
				return _checked;
			}
			set
			{
				_checked = value;
			}
		}
	}
}
