/*
 * Records analytics events and sends each one as an HTTP GET to a fixed URL, tagged with a
 * per-install user hash and the product hash. Init enables sending only on mobile platforms or
 * when RunInEditor is set, and only when a product hash is given. It then loads the user hash from
 * PlayerPrefs. If no hash is stored, Init snapshots SystemInfo and asks the server for one. Until
 * the hash exists, events are buffered and later flushed. The received hash is written to
 * PlayerPrefs by the next gameplay or payment event.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Net;
using System.Text;
using UnityEngine;

using QuadaTix.Framework;

#endregion

namespace QuadaTix.TinyLytics
{
	public class TinyLytics : MonoSingleton<TinyLytics>
	{
		const string Url = "http://analytics.example";
		const string StorageKey = "QuadaTixAnalytics_UserHash";

		#region Public Members

		public bool IsDebug;
		public bool RunInEditor;
		public string ProductHash;

		#endregion

		#region Private Members

		Dictionary<string,string> _hardwareList;

		Dictionary<string,string> _dataToSend;
		Dictionary<string,string> _userdataToSend;

		bool _saveNextFrame;

		#endregion

		#region Properties

		public static string UserHash
		{
			get;
			private set;
		}

		public bool IsRunning
		{
			get;
			private set;
		}

		#endregion

		void Start()
		{
			Init();
		}

		#region Init

		public void Init()
		{
			// IsRunning gates every public event method, so events before Init or on non-mobile
			// builds are silently dropped.
			IsRunning = Application.isMobilePlatform || RunInEditor;
			if(IsRunning == false)
			{
				Debug.LogWarning("Tiny Lytics: SDK is setup to run on mobile devices only :'(. It you want so, set TinyLytics.RunInEditor = true.");
				return;
			}

			if(ProductHash == string.Empty)
			{
				Debug.LogWarning("Tiny Lytics: Product Hash not set. Please use SetHash(XXX) or use Init(XXX).");
				IsRunning = false;
				return;
			}

			_dataToSend = new Dictionary<string,string>();
			_userdataToSend = new Dictionary<string, string>();

			// GetString returns an empty string when nothing is stored, which selects the
			// create-user path below.
			UserHash = PlayerPrefs.GetString(StorageKey);

			if(IsDebug)
			{
				Debug.Log("Get UserHash: " + UserHash);
			}

			if(UserHash == string.Empty)
			{
				_hardwareList = new Dictionary<string, string>();

				SaveHardwareInfos();

				string url = Url + "/data/createUser?product=" + ProductHash;
				if(IsDebug)
					Debug.Log("Analytics Request: " + url);

				// The response arrives in RequestAction, and events raised before then are
				// buffered by SendData.
				Singleton<RequestManager>.Instance.DoRequest(url, RequestAction);
			}

			// Without a hash yet, these three go into the user-data buffer rather than the
			// network.
			UserEvent("bootup", "1");
			UserEvent("version", Application.version);

			UserEvent("language", Application.systemLanguage.ToString());
		}

		#endregion

		#region Event Handler

		public void GameplayEvent(string key, int value)
		{
			if(IsRunning == false)
				return;

			if(IsDebug)
				Debug.Log("Add Gameplay Event: " + key + " = " + value);

			SendData("data", key, value.ToString());
			SaveUserHash();
		}

		public void UserEvent(string key, string value)
		{
			if(IsRunning == false)
				return;

			if(IsDebug)
				Debug.Log("Add User Event: " + key + " = " + value);

			SendData ("userdata", key, value);
		}

		public void PaymentEvent(string key, string currency, int price)
		{
			if(IsRunning == false)
				return;

			if(IsDebug)
				Debug.Log("Add Payment Event: " + key + " = " + price + " " + currency);

			// The currency and price are joined with a pipe, so "EUR" and 199 become "EUR|199".
			SendData("payment", key, currency + "|" + price);
			SaveUserHash();
		}

		void SendData(string action, string key, string value)
		{
			// Only "data" and "userdata" actions are buffered, keeping the latest value per key. A
			// payment arriving before the hash exists is not kept.
			if(UserHash == string.Empty)
			{
				if(action == "data")
				{
					if(_dataToSend.ContainsKey(key))
					{
						_dataToSend[key] = value;
					}
					else
					{
						_dataToSend.Add(key, value);
					}
				}
				else if(action == "userdata")
				{
					if(_userdataToSend.ContainsKey(key))
					{
						_userdataToSend[key] = value;
					}
					else
					{
						_userdataToSend.Add(key, value);
					}
				}

				return;
			}

			// The current event is sent first, then buffered gameplay data, then buffered user
			// data. Both buffers are then cleared so nothing is resent.
			RequestToServer(action, key, value);

			foreach(KeyValuePair<string, string> entry  in _dataToSend)
			{
				RequestToServer("data", entry.Key, entry.Value);
			}

			foreach(KeyValuePair<string, string> entry  in _userdataToSend)
			{
				RequestToServer("userdata", entry.Key, entry.Value);
			}

			_dataToSend.Clear();
			_userdataToSend.Clear();
		}

		void RequestToServer(string action, string key, string value)
		{
			string url = Url;
			// Only the value is Base64-encoded from UTF-8 and escaped; "1" becomes "MQ%3D%3D".
			url += "/data/" + action + "?user=" + UserHash + "&key=" + key + "&val=" + Uri.EscapeDataString(EncodeBase64(value)) + "&product=" + ProductHash;

			if(IsDebug)
				Debug.Log("Analytics Request: " + url);

			Singleton<RequestManager>.Instance.DoRequest(url, null);
		}

		#endregion

		#region Callback

		void RequestAction(WebExceptionStatus status, string content)
		{
			// On failure the hash stays empty, so later events keep buffering. Nothing here
			// retries.
			if(status != WebExceptionStatus.Success)
				return;

			if(content == string.Empty || content[0] != '{')
			{
				Debug.LogWarning("TinyLytics UserHash Param defect! :'(");
				return;
			}

			// The ten characters starting at index 9 of the response become the hash. A response
			// shorter than 19 characters throws here.
			UserHash = content.Substring(9, 10);
			// The flag defers persisting the hash until SaveUserHash runs from GameplayEvent or
			// PaymentEvent. UserEvent never saves it.
			_saveNextFrame = true;

			// This sends through UserEvent with the hash now set, which also flushes everything
			// buffered.
			SendHardwareInfos();
		}

		#endregion

		#region Hardware

		void SaveHardwareInfos()
		{
			// The flags cover public and non-public, static and instance properties. Each one that
			// fails to read or stringify is skipped with a warning.
			var infos = typeof(SystemInfo).GetProperties(BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

			foreach(PropertyInfo info in infos)
			{
				try
				{
					string key = info.Name;
					string val = info.GetValue(typeof(SystemInfo), null).ToString();

					_hardwareList.Add(key, val);
				}
				catch
				{
					Debug.LogWarning("QuadaTix Analytics Cast Property failed! :'(");
				}
			}

			_hardwareList.Add("platform", Application.platform.ToString());
		}

		void SendHardwareInfos()
		{
			string json = MiniJSON.jsonEncode(_hardwareList);

			if(IsDebug)
				Debug.Log("Hardware JSON " + json);

			UserEvent("hardware", json);
		}

		#endregion

		#region Base64

		string EncodeBase64(string str)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(str);

			return Convert.ToBase64String(bytes);
		}

		string DecodeBase64(string str)
		{
			byte[] bytes = Convert.FromBase64String(str);

			return Encoding.UTF8.GetString(bytes);
		}

		#endregion

		void SaveUserHash()
		{
			if(_saveNextFrame == false)
				return;

			_saveNextFrame = false;

			PlayerPrefs.SetString(StorageKey, UserHash);
		}
	}
}
