/*
 * Hands out one shared advertising-id provider, created when the static class is initialized; the
 * factory always builds the Android implementation on Unity's asynchronous advertising identifier
 * request. That provider caches the id and tracking flag from the callback. While the id is still
 * empty and no request is pending, reading it starts a new request, so reads before the callback
 * return null and later reads return the cached value. A fixed-value editor provider is also
 * defined, but the factory does not use it.
 */
using UnityEngine;

namespace BouncingBallAds.AdvertisingIds
{
	public static class AdvertisingIdUtils
	{
		static readonly IAdvertisingIdProvider Instance = CreateAdvertisingIdProvider();

		public static IAdvertisingIdProvider GetProvider()
		{
			
			return Instance;
		}

		static IAdvertisingIdProvider CreateAdvertisingIdProvider()
		{
				return new AndroidAdvertisingIdProvider();
		}


	}




	class AndroidAdvertisingIdProvider : IAdvertisingIdProvider
	{
		// Properties
		string _advertisingId;
		/// <summary>
		/// Stays true until a callback reports otherwise.
		/// </summary>
		bool _trackingEnabled;
		/// <summary>
		/// Guards against stacking requests while one is in flight.
		/// </summary>
		bool _isRequestingAdvertisingId;

		// Construction
		internal AndroidAdvertisingIdProvider()
		{
			
			// Tracking reads as enabled until the first callback comes back. Where the request is
			// not supported no callback comes, so nothing is pending.
			_trackingEnabled = true;
			_isRequestingAdvertisingId = true;
			if (!Application.RequestAdvertisingIdentifierAsync(RequestAdvertisingIdCallback))
				_isRequestingAdvertisingId = false;


		}



		void RequestAdvertisingIdCallback(
			string advertisingId,
			bool trackingEnabled,
			string errorMsg)
		{
			// errorMsg is ignored; a failed request still clears the pending flag, so the next
			// GetAdvertisingId with an empty id asks again.
			_isRequestingAdvertisingId = false;
			_advertisingId = advertisingId;
			_trackingEnabled = trackingEnabled;
		}

		// IAdvertisingIdProvider implementation
		public string GetAdvertisingId()
		{
			// For example, if the constructor's request is still pending, this returns null
			// without a new request; after a callback that gave an empty id, it starts a fresh
			// request and still returns the empty value this time.
			if (string.IsNullOrEmpty(_advertisingId) && !_isRequestingAdvertisingId)
			{
				_isRequestingAdvertisingId = true;
				if (!Application.RequestAdvertisingIdentifierAsync(RequestAdvertisingIdCallback))
					_isRequestingAdvertisingId = false;

			}
			return _advertisingId;


		}

		public bool IsTrackingEnabled()
		{
			return _trackingEnabled;
		}
	}


	public class UnityEditorAdvertisingIdProvider : IAdvertisingIdProvider
	{
		// Construction
		public UnityEditorAdvertisingIdProvider()
		{
		}

		// IAdvertisingIdProvider implementation
		public string GetAdvertisingId()
		{
			// A fixed id with tracking always enabled.
			return "unity-editor-advertising-id";
		}

		public bool IsTrackingEnabled()
		{
			return true;
		}
	}


}
