// The start: plays the engine's part and the updater's part for the update screen.
// `dotnet run --project example -- android` runs it as on an Android device.
using System;
using UnityEngine;
using Resource;

namespace Example
{
	public static class Program
	{
		/// <summary>
		/// The single model that Init receives and every Step mutates; Main writes the download and
		/// uncompress figures into it before the frame that shows them.
		/// </summary>
		private static UpdateStateMVo s_model = new UpdateStateMVo();

		public static void Main(string[] args)
		{
			if(args.Length > 0 && args[0] == "android")
				Application.platform = RuntimePlatform.Android;
			UpdateProcessView.Init(s_model, () => Console.WriteLine("ready"), () => Console.WriteLine("closed"));
			Step(UpdateState.Connecting);
			Step(UpdateState.Update);
			s_model.m_totalUpdateCount = 3;
			s_model.m_totalUpdateSize = 3 * 2097152;
			for(int i = 0; i < 3; i++)
			{
				s_model.m_currentUpdateCount = i;
				s_model.m_currentUpdateSize = i * 2097152;
				s_model.m_currentBytesDownloaded = 1048576;
				// The figures are floats, so this is a fraction: for i = 0, (0 + 1048576) /
				// 6291456 ≈ 0.167, and for i = 2, (4194304 + 1048576) / 6291456 ≈ 0.833.
				s_model.m_currentDownloadPercentages = (s_model.m_currentUpdateSize + 1048576) / s_model.m_totalUpdateSize;
				Step(UpdateState.Update);
			}
			s_model.m_currentUncompressSize = 1;
			s_model.m_totalUncompressSize = 2;
			Step(UpdateState.Uncompress);
			// Runs each state from UpdateEnd to End in enum order, one frame each.
			for(UpdateState state = UpdateState.UpdateEnd; state <= UpdateState.End; state++)
				Step(state);
			UnityEngine.Object.Destroy(UpdateProcessView._instance.transform.parent.gameObject);
			foreach(var call in PluginSDK.NxSDKInterfaceInit.Instance.calls)
				Console.WriteLine("SDK " + call.Key + " " + call.Value);
		}

		private static void Step(UpdateState state)
		{
			// The state is set before the frame because the view reads the model only during its
			// Update.
			s_model.m_updateState = state;
			Time.RunFrame(0.25f);
			GameObject view = UpdateProcessView._instance.gameObject;
			UILabel tips = NxUICommonTools.GetChild<UILabel>(view, "Container/Label");
			UILabel progress = NxUICommonTools.GetChild<UILabel>(view, "Container/Label2");
			// The width of the bar sprite under Loading_back, printed so the progress can be
			// followed.
			int width = NxUICommonTools.GetChild<UISprite>(view, "Loading_back/Loading_jindu").width;
			Console.WriteLine("{0}: [{1}] [{2}] bar {3}", state, tips.text, progress.text, width);
		}
	}
}
