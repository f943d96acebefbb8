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
	}
}
