using System;
using System.Threading;
using JetBrains.Annotations;
using Zenroro.OnDemand.Runtime.UI;
using UnityEngine;
using Zenroro.OnDemand.Runtime.Data;
using Zenroro.OnDemand.Runtime.Core;
using Zenroro.OnDemand.Runtime.Utility;

namespace Zenroro.OnDemand.Runtime.Components
{
	public abstract class MediaKeeperInstance : MonoBehaviour
	{
		private enum LoadMode { Manual = -1, OnStart = 0, OnEnable = 1 }

		[Header("Settings")]
		[SerializeField] private LoadMode m_loadMode = LoadMode.OnEnable;

		[Header("References")]
		[SerializeField] protected DatabaseUi m_databaseUi = null;

		private CancellationTokenSource _token = null;

		public event OnDatabaseDownloadedEventHandler OnDatabaseDownloaded = null;

		public MediaInfoCollection Collection { get; private set; } = null;

		private void OnEnable()
		{
			OnEnabled();           // <- external call


			if (m_loadMode != LoadMode.OnEnable) return;
			LoadContentsAsync();
		}

		private void Start()
		{
			OnStarted();           // <- external call


			if (m_loadMode != LoadMode.OnStart) return;
			LoadContentsAsync();
		}

		private void OnDisable()
		{
			OnDisabled();           // <- external call

			if (m_loadMode != LoadMode.OnEnable) return;

			// Only OnEnable mode cancels here, so a re-enable starts over; other modes keep
			// loading while disabled.
			_token?.Cancel();
		}

		private void OnDestroy()
		{
			OnDestroyed();           // <- external call

			// Only OnStart mode cancels on destroy; a manual load is left running.
			if (m_loadMode != LoadMode.OnStart) return;

			_token?.Cancel();
			_token?.Dispose();
		}

		[PublicAPI]
		[ContextMenu("Load Contents")]
		public void LoadContents()
		{
			// Manual loads are refused in the other modes so automatic loading stays the only
			// trigger there.
			if (m_loadMode != LoadMode.Manual)
			{
				Debug.LogWarning("Aborting: load mode is not set to 'Manual'\n", this);
				return;
			}

			LoadContentsAsync();
		}

		private async void LoadContentsAsync()
		{
			// Every load mode hands the list its target, so a list click reaches DoAction. Assumes
			// m_databaseUi is assigned; it is not checked for null.
			m_databaseUi.SetTarget(this);

			// A load already in flight wins; repeated calls return here until it finishes and
			// clears the token. A cancelled load does not count, so a re-enable starts over.
			if (_token != null && !_token.IsCancellationRequested) return;
			CancellationTokenSource token = _token = new CancellationTokenSource();

			// The awaited download resumes after the await; a null result skips both notifications
			// but still clears the token.
			Collection = await RemoteHelper.DownloadMediaDatabaseAsync(_token.Token, OnFormatLink);

			if (Collection != null)
			{
				OnDatabaseLoaded(Collection);           // <- external call
				OnDatabaseDownloaded?.Invoke(Collection);
			}

			// Clearing the token lets a later enable or manual call start a fresh download; the
			// token of a newer load that replaced a cancelled one is left in place.
			token.Dispose();
			if (_token == token) _token = null;
		}

		protected virtual void OnStarted() { }
		protected virtual void OnEnabled() { }
		protected virtual void OnDisabled() { }
		protected virtual void OnDestroyed() { }
		protected virtual string OnFormatLink(string str) => str;
		protected virtual void OnDatabaseLoaded(MediaInfoCollection database) { }
		public virtual void DoAction(MediaInfo media) { }
	}
}
