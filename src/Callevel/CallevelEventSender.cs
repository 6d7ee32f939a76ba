/*
 * Builds analytics event records for a Unity app and posts them as JSON to a fixed endpoint
 * through GamesQuery.POST coroutines. Every public Send method funnels into SendCallevelEvent,
 * which stamps the record with app version, installation id, UTC epoch times, reachability and
 * vendor id. While the network is unreachable, records go into a capped in-memory backlog that is
 * mirrored to CallevelEventStorage. The next send made while reachable appends to that backlog,
 * posts the whole batch and saves the now-empty list. Awake must run before any Send call, since
 * it creates the providers and loads the saved events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Callevel {
	[Serializable]
	public class CallevelEventSender : MonoBehaviour {
		/// <summary>
		/// Cap on the offline backlog; once it is full, the oldest record is dropped for each new
		/// one.
		/// </summary>
		private const int MaximumNumberOfEventsPersisted = 50;

		private const string EventTypeApplicationStart = "application_start";
		private const string EventTypeAdvertisingId = "advertising_id";
		private const string EventTypeInAppPurchased = "inapp_purchased";
		private const string EventTypeLevelCompleted = "level_completed";
		private const string EventTypeAdShow = "ad_show";
		private const string EventTypeRewardShow = "reward_show";
		private const string EventTypeRewardSucceeded = "reward_succeeded";
		private const string EventTypeRewardDismiss = "reward_dismiss";
		private const string EventTypeBannerShow = "banner_show";
		private const string EventTypeGameReport = "game_report_v2";
		private const string EventTypeAchivementCompleted = "achievement_completed";

		/// <summary>
		/// Unix epoch, which CreateEventPayload subtracts from DateTime.UtcNow.
		/// </summary>
		private readonly DateTime _epochDateTime = new DateTime(1970, 1, 1, 0, 0, 0);

		// This is used for fast testing and experimentation. Do not use now, while in production.
		private const string CallevelEndPointDev = "https://dev.events.example/v1/event";
		private const string CallevelEndPointProd = "https://events.example/v1/event";
		/// <summary>
		/// Every POST, single or batched, goes to this endpoint.
		/// </summary>
		private const string CallevelEndPoint = CallevelEndPointProd;

		/// <summary>
		/// Must be assigned before any send, because its POST enumerator is handed to
		/// StartCoroutine.
		/// </summary>
		public GamesQuery GamesQuery;

		private CallevelInstallationIdProvider _callevelInstallationIdProvider;
		private CallevelEventStorage _callevelEventStorage;

		/// <summary>
		/// Loaded in Awake and saved to storage after every change, so the stored copy matches this
		/// list.
		/// </summary>
		private List<EventPayload> _persistedEvents;

		private PlatformInfo.IPlatformInfoProvider _platformInfoProvider;

		private void Awake() {
			_callevelInstallationIdProvider = new CallevelInstallationIdProvider();
			_callevelEventStorage = new CallevelEventStorage();
			_persistedEvents = _callevelEventStorage.GetSavedEvents();
			_platformInfoProvider = PlatformInfo.PlatformInfoProviders.CreatePlatformInfoProvider();
		}

		public void SendApplicationStartEvent() {
			SendCallevelEvent(EventTypeApplicationStart);
		}

		/// <summary>
		/// A null id sends nothing, while an empty string is still sent.
		/// </summary>
		public void SendAdvertisingId(string advertistingId) {
			if(advertistingId == null) {
				return;
			}

			SendCallevelEvent(EventTypeAdvertisingId, advertistingId);
		}

		public void SendInAppPurchasedEvent(string inAppKey) {
			SendCallevelEvent(EventTypeInAppPurchased, inAppKey);
		}

		public void SendInterstitialShowEvent(string adServiceName, string placementId) {
			// The value joins service and placement with '#', so "Svc" and "7" become "Svc#7".
			SendCallevelEvent(EventTypeAdShow, adServiceName + "#" + placementId);
		}

		public void SendRewardShowEvent(string adServiceName, string placementId) {
			SendCallevelEvent(EventTypeRewardShow, adServiceName + "#" + placementId);
		}
		
		public void SendRewardSucceededEvent(string adServiceName, string placementId) {
			SendCallevelEvent(EventTypeRewardSucceeded, adServiceName + "#" + placementId);
		}

		public void SendRewardDismissEvent(string adServiceName, string placementId) {
			SendCallevelEvent(EventTypeRewardDismiss, adServiceName + "#" + placementId);
		}
		
		public void SendBannerShowEvent(string adServiceName, string placementId) {
			SendCallevelEvent(EventTypeBannerShow, adServiceName + "#" + placementId);
		}

		public void SendGameReport(string gameReport) {
			SendCallevelEvent(EventTypeGameReport, gameReport);
		}		
		
		public void SendAchievementCompletedEvent(string achievementId) {
			SendCallevelEvent(EventTypeAchivementCompleted, achievementId);
		}

		/// <summary>
		/// The value defaults to empty, which is what the application start event sends.
		/// </summary>
		private void SendCallevelEvent(string eventType, string value = "") {
			var eventPayload = CreateEventPayload(eventType, value);

			if (!IsNetworkReachable()) {
				PersistEvent(eventPayload);
				return;
			}

			// A pending backlog is sent together with the new event, appended last, so one POST
			// keeps the order in which events were created.
			if (_persistedEvents.Count > 0) {
				_persistedEvents.Add(eventPayload);
				FlushAndSendPersistedEvents();
				return;
			}

			var events = new EventPayload[] {
				eventPayload
			};
			var payload = new EventsPayload(events);
			var json = JsonUtility.ToJson(payload);

			StartCoroutine(GamesQuery.POST(CallevelEndPoint, json));
		}

        /// <summary>
        /// The JSON is built before Clear, so the batch is captured, and the empty list is then
        /// saved so storage no longer holds these events.
        /// </summary>
        private void FlushAndSendPersistedEvents() {
            var payload = new EventsPayload(_persistedEvents.ToArray());
            var json = JsonUtility.ToJson(payload);

            _persistedEvents.Clear();
            _callevelEventStorage.SaveEvents(_persistedEvents);

            StartCoroutine(GamesQuery.POST(CallevelEndPoint, json));
        }

        private void PersistEvent(EventPayload eventPayload) {
			// With 50 records held, index 0 (the oldest) is removed before the add, so the count
			// stays at 50.
			if (_persistedEvents.Count >= MaximumNumberOfEventsPersisted) {
				_persistedEvents.RemoveAt(0);
			}

			_persistedEvents.Add(eventPayload);

			_callevelEventStorage.SaveEvents(_persistedEvents);
		}

		private EventPayload CreateEventPayload(string eventType, string value) {
			var appVersion = Application.version;
			var installationId = _callevelInstallationIdProvider.GetInstallationId();
			// Seconds and milliseconds come from one TimeSpan, and the long casts truncate, so 1.5
			// s gives local_ts 1 and local_ts_millis 1500.
			TimeSpan timeSinceEpoch = DateTime.UtcNow.Subtract(_epochDateTime);
			var localTs = (long)timeSinceEpoch.TotalSeconds;
			var localTsMillis = (long)timeSinceEpoch.TotalMilliseconds;
			// Reachability is checked again here, so records queued while offline carry online =
			// false.
			var online = IsNetworkReachable();
			string vendorId = _platformInfoProvider.GetVendorId();
			return new EventPayload(appVersion, installationId, eventType, localTs, localTsMillis, online, vendorId, value);
		}

		private static bool IsNetworkReachable() {
			return Application.internetReachability != NetworkReachability.NotReachable;
		}

		/// <summary>
		/// JsonUtility writes public fields under their own names, so these snake_case names are
		/// the JSON keys.
		/// </summary>
		[Serializable]
		public class EventPayload {
			public string app_version;
			public string installation_id;
			public string event_type;
			public string value;
			public long local_ts;
			public long local_ts_millis;
			public bool online;
			public string vendor_id;

			public EventPayload(string appVersion, string installationId,
				string eventType, long localTs, long localTsMillis, bool isOnline, string vendorId, string optional_value = "") {
				app_version = appVersion;
				installation_id = installationId;
				event_type = eventType;
				value = optional_value;
				local_ts = localTs;
				local_ts_millis = localTsMillis;
				online = isOnline;
				vendor_id = vendorId;
			}
		}

		/// <summary>
		/// JsonUtility cannot serialize a bare array, so the batch is wrapped and sent as
		/// {"events":[...]}.
		/// </summary>
		[Serializable]
		public class EventsPayload {
			public EventPayload[] events;

			public EventsPayload(EventPayload[] events) {
				this.events = events;
			}
		}
	}
}
