using System;
using System.IO;
using System.Linq;
using LitJson;
using PluginSDK;
using Resource;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public class UpdateProcessViewTests : IDisposable
	{
		private UpdateStateMVo m_model = new UpdateStateMVo();
		private int m_readyCount;
		private object[] m_assetsAtReady;
		private int m_closeCount;

		private UpdateProcessView View { get { return UpdateProcessView._instance; } }
		private UISprite Bar { get { return Child<UISprite>("Loading_back/Loading_jindu"); } }

		/// <summary>
		/// Clearing the recorded calls first lets Recorded see only this test's calls. The ready
		/// callback snapshots the loaded assets at the moment it fires. withClose false passes a
		/// null close callback.
		/// </summary>
		private void Start(RuntimePlatform platform = RuntimePlatform.LinuxPlayer, bool withClose = true)
		{
			Application.platform = platform;
			NxSDKInterfaceInit.Instance.calls.Clear();
			UpdateProcessView.Init(m_model, () => { m_readyCount++; m_assetsAtReady = LoadedAssets(); }, withClose ? () => m_closeCount++ : (Action)null);
		}

		private T Child<T>(string path) where T : Component
		{
			return NxUICommonTools.GetChild<T>(View.gameObject, path);
		}

		/// <summary>
		/// Returns the tips label after the frame; the default step is 0.1 s.
		/// </summary>
		private string Frame(UpdateState state, float deltaTime = 0.1f)
		{
			m_model.m_updateState = state;
			Time.RunFrame(deltaTime);
			return Child<UILabel>("Container/Label").text;
		}

		/// <summary>
		/// For example, Download(5242880, 1048576) gives (5242880 + 1048576) / 10485760 = 0.6.
		/// </summary>
		private void Download(float doneBytes, float inFlightBytes)
		{
			m_model.m_currentUpdateCount = 2;
			m_model.m_totalUpdateCount = 4;
			m_model.m_currentUpdateSize = doneBytes;
			m_model.m_currentBytesDownloaded = inFlightBytes;
			m_model.m_totalUpdateSize = 10485760;
			m_model.m_currentDownloadPercentages = (doneBytes + inFlightBytes) / 10485760;
		}

		private JsonData[] Recorded(string type)
		{
			return NxSDKInterfaceInit.Instance.calls.Select(c => JsonMapper.ToObject(c.Value)).Where(d => (string)d["type"] == type).ToArray();
		}

		private object[] LoadedAssets()
		{
			return new object[] { Child<UITexture>("Bg").mainTexture, Child<UILabel>("Container/Label").trueTypeFont, Child<UILabel>("Container/Label2").trueTypeFont,
				Bar.atlas, Child<UISprite>("Loading_back").atlas, Child<UISprite>("Under").atlas };
		}

		/// <summary>
		/// xUnit calls this after each test; End_HidesTheViewAndClosesOnce also calls it midway to
		/// build a second view.
		/// </summary>
		public void Dispose()
		{
			Screen.width = 1280;
			Screen.height = 720;
			UnityEngine.Object.Destroy(View.transform.parent.gameObject);
		}

		[Fact]
		public void Init_BuildsRootCameraAndView()
		{
			Start();
			GameObject root = View.transform.parent.gameObject;
			UIRoot uiRoot = root.GetComponent<UIRoot>();
			Assert.Equal((1280, 720, true, false, 5), (uiRoot.manualWidth, uiRoot.manualHeight, uiRoot.fitHeight, uiRoot.fitWidth, root.layer));
			Assert.Equal(-1, root.GetComponent<UIPanel>().depth);
			Camera camera = root.transform.Find("Camera").GetComponent<Camera>();
			Assert.Equal((1 << 5, 2f, CameraClearFlags.Depth), (camera.cullingMask, camera.depth, camera.clearFlags));
			Assert.Equal("UIUpdateView", View.gameObject.name);
			Assert.Same(m_model, UpdateProcessView.GetUpdateState());
		}

		[Fact]
		public void Awake_LoadsHdBackgroundFontAndAtlasThenCallsReadyOnce()
		{
			// 1024 / 768 ≈ 1.33, below UpdateManager.isPad's 1.7 limit; the test expects the "_hd"
			// background.
			Screen.width = 1024;
			Screen.height = 768;
			Start();
			Frame(UpdateState.Connecting);
			Assert.Equal(1, m_readyCount);
			Assert.All(m_assetsAtReady, Assert.NotNull);
			Assert.Equal(ResourcePath.GetHashFileName("updateloading_hd") + ".jpg", Child<UITexture>("Bg").mainTexture.name);
		}

		[Theory]
		[InlineData(RuntimePlatform.LinuxPlayer, "正在等待加載配置", "正在檢查配置", "正在解壓資源25%", "檢查完成，加載配置中(不消耗流量)")]
		[InlineData(RuntimePlatform.Android, "正在為您檢查資源更新", "正在為您檢查資源更新", "正在為您檢查資源更新25%", "檢查完成，已是最新版本")]
		public void Update_ShowsTheTextOfEachPhase(RuntimePlatform platform, string connecting, string checking, string uncompress, string updateEnd)
		{
			Start(platform);
			Assert.Equal(connecting, Frame(UpdateState.Connecting));
			// A second frame of 0.15 s, 0.25 s in all, expects one dot after the text.
			Assert.Equal(connecting + ".", Frame(UpdateState.Connecting, 0.15f));
			Assert.Equal(checking, Frame(UpdateState.Update));
			Assert.Equal(0, Bar.width);
			m_model.m_currentUncompressSize = 1;
			m_model.m_totalUncompressSize = 4;
			Assert.Equal(uncompress, Frame(UpdateState.Uncompress));
			Assert.Equal(25, Bar.width);
			Assert.Equal(updateEnd, Frame(UpdateState.UpdateEnd));
			Assert.Equal(0, Bar.width);
			Assert.Equal("初始化命名空間", Frame(UpdateState.LoadDll3));
			Assert.Equal("", Child<UILabel>("Container/Label2").text);
		}

		[Fact]
		public void Update_Checking_SendsTheCheckEventOnceOnAndroid()
		{
			Start(RuntimePlatform.Android);
			// There are two checking frames, yet Assert.Single expects exactly one CheckResources
			// event.
			Frame(UpdateState.Update);
			Frame(UpdateState.Update);
			JsonData check = Assert.Single(Recorded("CheckResources"));
			Assert.Equal(NxSDKInterfaceInit.Instance.GetDeviceId(), (string)check["deviceId"]);
		}

		[Fact]
		public void GotInitJsonData_LoadingBarHidesOrShowsTheBarAndAndroidText()
		{
			Start(RuntimePlatform.Android);
			// A missing LoadingBar key, "{}", expects the bar shown. Hidden means zero alpha on
			// all three sprites and an empty tips text.
			foreach(var (data, shown) in new[] { ("{'LoadingBar':'0'}", false), ("{}", true), ("{'LoadingBar':'0'}", false), ("{'LoadingBar':'1'}", true) })
			{
				View.GotInitJsonData(JsonMapper.ToObject("{'data':" + data + "}"));
				Assert.Equal((shown ? 1f : 0f, shown ? 1f : 0f, shown ? 0.58f : 0f), (Bar.color.a, Child<UISprite>("Loading_back").color.a, Child<UISprite>("Under").color.a));
				Assert.Equal(shown, Frame(UpdateState.Connecting) != "");
			}
		}

		[Fact]
		public void End_HidesTheViewAndClosesOnce()
		{
			Start();
			Frame(UpdateState.End);
			View.CloseView();
			Assert.False(View.gameObject.activeSelf);
			Assert.Equal(1, m_closeCount);
			Assert.Equal(new[] { 100 }, Recorded("UpdateResources").Select(d => (int)d["value"]));
			View.OpenView();
			Assert.True(View.gameObject.activeSelf);
			// The view is rebuilt with no close callback: it still hides at End, and the count
			// stays 1.
			Dispose();
			Start(withClose: false);
			Frame(UpdateState.End);
			Assert.False(View.gameObject.activeSelf);
			Assert.Equal(1, m_closeCount);
		}

		[Fact]
		public void LoadOrDownload_TakesTheDownloadedBundleOverTheShippedOne()
		{
			Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Font"));
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "Font", "FontSimhei"), "Downloaded Font");
			try
			{
				Start();
				Assert.Equal("Downloaded", Child<UILabel>("Container/Label").trueTypeFont.name);
			}
			finally
			{
				Directory.Delete(Application.persistentDataPath, true);
			}
		}

		[Fact]
		public void Update_Downloading_ShowsMegabytesCountsPercentAndBar()
		{
			Start();
			// A 400-wide back makes 60% give a bar width of 240.
			Child<UISprite>("Loading_back").width = 400;
			Download(5242880, 1048576);
			Assert.Equal("共(5.00M/10.00M)(2/4)", Frame(UpdateState.Update));
			Assert.Equal("正在下載資源(60%)", Child<UILabel>("Container/Label2").text);
			Assert.Equal(240, Bar.width);
		}

		[Fact]
		public void Update_Downloading_ReportsEachTenOnceRoundedDown()
		{
			Start(RuntimePlatform.Android);
			foreach(int percent in new[] { 5, 37, 38, 52 })
			{
				// percent × 104857.6 is that percent of 10485760 bytes. The values 5, 37, 38 and
				// 52 expect reports of 30 and 50 only: 38 stays within the thirties already
				// reported, and 5 reports nothing.
				Download(percent * 104857.6f, 0);
				Frame(UpdateState.Update);
			}
			Assert.Equal(new[] { 30, 50 }, Recorded("UpdateResources").Select(d => (int)d["value"]));
		}

		[Fact]
		public void OnDestroy_ClearsTextureAtlasAndFontReferences()
		{
			Start();
			// Destroying the root runs OnDestroy, after which all six asset references are
			// expected to be null.
			UnityEngine.Object.Destroy(View.transform.parent.gameObject);
			Assert.All(LoadedAssets(), Assert.Null);
		}
	}
}
