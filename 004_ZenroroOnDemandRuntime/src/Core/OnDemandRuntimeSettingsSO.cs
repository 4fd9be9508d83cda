using UnityEngine;

namespace Zenroro.OnDemand.Runtime.Core
{
	/// <summary>
	/// Where the media database lives and the tokens that open it and its files.
	/// </summary>
	[CreateAssetMenu(menuName = "Zenroro/On Demand/Runtime Settings")]
	public class OnDemandRuntimeSettingsSO : ScriptableObject
	{
		/// <summary>
		/// Placeholders are {0} for the school id, {1} for the room id and {2} for the token.
		/// </summary>
		[SerializeField] private string m_databaseUrl = "http://127.0.0.1:5080/ondemand/{0}/{1}?token={2}";
		[SerializeField] private string m_token = "local-database-token";
		[SerializeField] private string m_fileToken = "local-file-token";

		private static OnDemandRuntimeSettingsSO _instance = null;

		/// <summary>
		/// The loaded settings; the shipped values are made on first use when none was handed in.
		/// </summary>
		public static OnDemandRuntimeSettingsSO Instance
		{
			get
			{
				if (_instance == null) _instance = CreateInstance<OnDemandRuntimeSettingsSO>();
				return _instance;
			}
			set => _instance = value;
		}

		public static string GetDatabaseUrlSafe() => Instance.m_databaseUrl ?? string.Empty;
		public static string GetTokenSafe() => Instance.m_token ?? string.Empty;
		public static string GetFileTokenSafe() => Instance.m_fileToken ?? string.Empty;
	}
}
