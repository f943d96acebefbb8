// Stand-in for the platform SDK: it sends nothing, and keeps each call it is given.
using System;
using System.Collections.Generic;

namespace PluginSDK
{
	public class NxSDKInterfaceInit
	{
		public static readonly NxSDKInterfaceInit Instance = new NxSDKInterfaceInit();
		public readonly List<KeyValuePair<string, string>> calls = new List<KeyValuePair<string, string>>();

		public string GetDeviceId()
		{
			return Environment.MachineName;
		}

		public void syveMexInvokeMethod(string method, string json)
		{
			calls.Add(new KeyValuePair<string, string>(method, json));
		}
	}
}
