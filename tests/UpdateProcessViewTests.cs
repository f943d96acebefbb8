using System;
using System.Collections;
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
		private int m_closeCount;

		private UpdateProcessView View { get { return UpdateProcessView._instance; } }
		private UISprite Bar { get { return Child<UISprite>("Loading_back/Loading_jindu"); } }

		private void Start(RuntimePlatform platform = RuntimePlatform.LinuxPlayer, bool withClose = true)
		{
			Application.platform = platform;
			NxSDKInterfaceInit.Instance.calls.Clear();
			UpdateProcessView.Init(m_model, () => m_readyCount++, withClose ? () => m_closeCount++ : (Action)null);
		}

		private T Child<T>(string path) where T : Component
		{
			return NxUICommonTools.GetChild<T>(View.gameObject, path);
		}

		private string Frame(UpdateState state, float deltaTime = 0.1f)
		{
			m_model.m_updateState = state;
			Time.RunFrame(deltaTime);
			return Child<UILabel>("Container/Label").text;
		}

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
		public void Update_Downloading_ShowsMegabytesCountsPercentAndBar()
		{
			Start();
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
				Download(percent * 104857.6f, 0);
				Frame(UpdateState.Update);
			}
			Assert.Equal(new[] { 30, 50 }, Recorded("UpdateResources").Select(d => (int)d["value"]));
		}

		[Fact]
		public void OnDestroy_ClearsTextureAtlasAndFontReferences()
		{
			Start();
			UnityEngine.Object.Destroy(View.transform.parent.gameObject);
			Assert.All(LoadedAssets(), Assert.Null);
		}
	}
}
