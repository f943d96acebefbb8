/*
 * Builds an NGUI root with its own orthographic UI camera, loads the update screen prefab from an
 * asset bundle and adds this component to it. When the component wakes, it starts loading a
 * background texture, a font and an atlas; once all three callbacks have run, the callback given
 * to Init fires a single time. Each frame, Update reads the shared update-state object and
 * rewrites the tip label, the progress label and the width of the bar fill, with an animated run
 * of dots on the tip text, and the End state closes the view. Check and download milestones go out
 * as JSON record events, each milestone only once. Static fields carry the callbacks and the state
 * object from Init to the instance that the load creates later.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
namespace Resource{
	public class UpdateProcessView:MonoBehaviour
	{
		/// <summary>
		/// Run by CheckCompletedAndCall once all three loads in Awake have finished, then set to
		/// null so that later increments do not run it again.
		/// </summary>
		private static Action _call;
		/// <summary>
		/// Run and cleared by CloseView, so only the first close calls it.
		/// </summary>
		private static Action _closeCallack;
		/// <summary>
		/// Static copy of the state object, so GetUpdateState works without an instance.
		/// </summary>
		private static UpdateStateMVo _updateStateMVo;
		/// <summary>
		/// Bytes per megabyte, used to show download sizes in M. For example, 5242880 bytes divided
		/// by 1048576 gives "5.00" with the "f2" format.
		/// </summary>
		private float m_fltRate = 1024*1024;
		private Vector3 underInitPos;
		private Vector3 objBarInitPos;
		/// <summary>
		/// Full bar width in pixels. Awake takes it from the fill sprite, but Update overwrites it
		/// every frame with the background sprite's width, and the fill width is always a fraction
		/// of this value.
		/// </summary>
		private int 	m_intBarW;
        /// <summary>
        /// These two strings select the branch in SetRecordPoint and are also sent as the event's
        /// type field.
        /// </summary>
        private string m_strCheckResources = "CheckResources";
        private string m_strUpdateResources = "UpdateResources";
        private const string SET_REC_EVENT = "RecordPoint";

        /// <summary>
        /// Cleared by the first check record, so the check event is sent at most once per instance.
        /// </summary>
        private bool m_isCheckResources = true;
		/// <summary>
		/// Counts finished asset loads. It is static and reset in Init, because the loads that
		/// increment it start only after Init returns.
		/// </summary>
		private static int _loadNum = 0;
		
		private GameObject m_go;
		private UITexture m_texBg;
		private UILabel m_updateTipsLabel;
		private UILabel m_updateProgressLabel;
		private UISprite m_updateProgressSprite;
        private UISprite m_bgProgressSprite;
		private UISprite m_bgUnderSprite;
		private UpdateStateMVo m_updateStateMvo;
		/// <summary>
		/// Points to the most recent instance that ran Awake.
		/// </summary>
		public static UpdateProcessView _instance;
		/// <summary>
		/// Indexed by dotNum, which cycles from 0 to 4, so the tip text ends with zero to four
		/// dots.
		/// </summary>
		private static string[] DotStr = new string[]{"","."
													,"..","...", "...."
													};
        
		/// <summary>
		/// 初始化界面
		/// </summary>
		public static void  Init(UpdateStateMVo mvo, Action call, Action closeCallack = null)
		{
			// The root fits its height to a 1280x720 design size on mobile. The camera draws and
			// takes events only from the UI layer, and it clears depth only, so it draws on top of
			// lower-depth cameras.
			GameObject mUIRoot2D = new GameObject("UI Root");
			mUIRoot2D.layer = LayerMask.NameToLayer("UI");
			UIRoot ro = mUIRoot2D.AddComponent<UIRoot>();
			ro.scalingStyle = UIRoot.Scaling.ConstrainedOnMobiles;
			ro.fitHeight = true;
			ro.fitWidth = false;
			ro.manualWidth = 1280;
			ro.manualHeight = 720;
			UIPanel uiPanel = mUIRoot2D.AddComponent<UIPanel>();
			uiPanel.depth = -1;
			GameObject go_UICamera = new GameObject("Camera");
			go_UICamera.transform.parent = mUIRoot2D.transform;
			Camera mUiCa2D = go_UICamera.AddComponent<Camera>();
			mUiCa2D.depth = 2;
			mUiCa2D.clearFlags = CameraClearFlags.Depth;
			mUiCa2D.orthographic = true;
			mUiCa2D.orthographicSize = 1;
			mUiCa2D.nearClipPlane = -10;
			mUiCa2D.farClipPlane = 10;
			mUiCa2D.cullingMask = 1 << LayerMask.NameToLayer("UI");
			mUiCa2D.eventMask = mUiCa2D.cullingMask;	
			
			UICamera uiCa = go_UICamera.AddComponent<UICamera>();
			uiCa.eventType = UICamera.EventType.UI_2D;
			uiCa.eventReceiverMask = mUiCa2D.cullingMask;
			uiCa.autoHideCursor = false;
			uiCa.debug = false;
			
			// The counter and callbacks are set before the load starts, because the component
			// whose Awake counts loads is created inside the load's callback.
			_loadNum = 0;
			_call = call;
			_closeCallack = closeCallack;
            UpdateManager.Instance.LoadOrDownload(new AssetBundleFileInfo("UIPrefabs/UIUpdate"), (AssetBundleFileInfo fileInfo) =>
            {
                GameObject uiUpdate = NGUITools.AddChild(mUIRoot2D, fileInfo.bundle.Load("UIUpdateView") as GameObject);
				
				// Awake runs when the component is added to an active object, before
				// updateStateMvo is set, so Awake must not read the state object; Update does,
				// from the next frame on.
				UpdateProcessView cs = uiUpdate.AddComponent<UpdateProcessView>();
				cs.updateStateMvo = mvo;
				_updateStateMVo = mvo;
                fileInfo.Unload();
            });
		}
		
		/// <summary>
		/// Returns the state object given to the latest Init, or null until that Init's prefab has
		/// loaded.
		/// </summary>
		public static UpdateStateMVo GetUpdateState()
		{
			return _updateStateMVo;
		}
		
		/// <summary>
		/// Each of the three load callbacks in Awake calls this, in whatever order they finish. The
		/// third call runs _call, and because _call is then set to null, any further calls do
		/// nothing.
		/// </summary>
		void CheckCompletedAndCall()
		{
			_loadNum ++;
			if(_loadNum >= 3 && _call != null)
			{
				_call();
				_call = null;				
			}
		}
		/// <summary>
		/// Write-only; Update reads the stored object every frame and needs it to be set.
		/// </summary>
		public UpdateStateMVo updateStateMvo
		{
			set{ m_updateStateMvo = value;}
		}
		/// <summary>
		/// Finds the widgets by child path, records the bar width, then starts the three loads that
		/// feed CheckCompletedAndCall. The background chooses the hd image when UpdateManager
		/// reports a pad.
		/// </summary>
		private void Awake()
		{
			_instance = this;
			m_texBg = NxUICommonTools.GetChild<UITexture>(this.gameObject, "Bg");
			m_updateTipsLabel = NxUICommonTools.GetChild<UILabel>(this.gameObject, "Container/Label");
			m_updateProgressLabel = NxUICommonTools.GetChild<UILabel>(this.gameObject, "Container/Label2");
			m_updateProgressLabel.gameObject.SetActive(true);
			m_updateProgressSprite = NxUICommonTools.GetChild<UISprite>(this.gameObject, "Loading_back/Loading_jindu");
            m_bgProgressSprite = NxUICommonTools.GetChild<UISprite>(this.gameObject, "Loading_back");
			m_bgUnderSprite = NxUICommonTools.GetChild<UISprite>(this.gameObject, "Under");
			
			m_intBarW = m_updateProgressSprite.width;
			
			string strHdName = ResourcePath.GetHashFileName("updateloading_hd") + ".jpg";
			string strName = ResourcePath.GetHashFileName("updateloading") + ".jpg";
			string strBgPath = !UpdateManager.Instance.isPad() ? strName : strHdName;
			UpdateManager.Instance.LoadStreamAssetTexture(strBgPath, (Texture texture) =>
            {
				m_texBg.mainTexture = texture;
				m_texBg.MarkAsChanged();
				CheckCompletedAndCall();
			});
			//字体
            UpdateManager.Instance.LoadOrDownload(new AssetBundleFileInfo("Font/FontSimhei"), (AssetBundleFileInfo fileInfo) =>
            {
				m_updateTipsLabel.trueTypeFont = fileInfo.bundle.mainAsset as Font;
				m_updateTipsLabel.MarkAsChanged();
				m_updateProgressLabel.trueTypeFont = fileInfo.bundle.mainAsset as Font;
				m_updateProgressLabel.MarkAsChanged();
				fileInfo.Unload();
				CheckCompletedAndCall();
			});
			//图集
            UpdateManager.Instance.LoadOrDownload(new AssetBundleFileInfo("UIAtla/AtlasMainMenuB"), (AssetBundleFileInfo fileInfo) =>
            {
				UIAtlas atlas = (fileInfo.bundle.mainAsset as GameObject).GetComponent<UIAtlas>();
				m_updateProgressSprite.atlas = atlas;
				m_updateProgressSprite.MarkAsChanged();
				m_bgProgressSprite.atlas = atlas;
				m_bgProgressSprite.MarkAsChanged();
				m_bgUnderSprite.atlas = atlas;
				m_bgUnderSprite.MarkAsChanged();
				fileInfo.Unload();
				CheckCompletedAndCall();
			});
		}
		/// <summary>
		/// The state seen in the last frame; starting from the enum default, any change restarts
		/// the dot animation.
		/// </summary>
		private UpdateState lastUpdateState;
		private int dotNum;
		private float dotTick;
        /// <summary>
        /// When false, the Android tip texts become empty; GotInitJsonData sets it.
        /// </summary>
        private bool isShowLoadText = true;
		private bool m_isUpdateProgressLeft = false;
		/// <summary>
		/// Created on the first download record, holding the ten milestones 10 to 100 and whether
		/// each has been sent.
		/// </summary>
		private Dictionary<int, bool> m_checkUpdateDic;

		/// <summary>
		/// Returns early until both labels are found. After that, every frame picks the text and
		/// bar width from the current state.
		/// </summary>
		private void Update () 
		{
			if(m_updateTipsLabel == null || m_updateProgressLabel == null)
				return;
			
			//更新文字后重置当前“...”
			if(lastUpdateState != m_updateStateMvo.m_updateState)
			{
				lastUpdateState = m_updateStateMvo.m_updateState;
				dotTick = 0;
				dotNum = 0;
			}
			//每0.2秒改变一个文字状态
			
			dotTick += Time.deltaTime;
			// Once more than 0.2 seconds have built up, the dot count moves on: 0, 1, 2, 3, 4,
			// then back to 0 because DotStr has five entries.
			if(dotTick > 0.2f)
			{
				dotTick = 0;
				dotNum = (dotNum + 1) % DotStr.Length;
			}
			m_intBarW = m_bgProgressSprite.width;
			switch(m_updateStateMvo.m_updateState)
			{
				case UpdateState.Connecting:
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        m_updateTipsLabel.text = isShowLoadText ? string.Format("正在為您檢查資源更新{0}", DotStr[dotNum]) : string.Empty;
                    }
                    else
                    {
                        m_updateTipsLabel.text = string.Format("正在等待加載配置{0}", DotStr[dotNum]);
                    }
					m_updateProgressLabel.text = string.Empty;
					m_updateProgressSprite.width = 0;
				break;

				case UpdateState.Uncompress:
					// For example, 30 of 120 bytes uncompressed gives 0.25, shown as "25%", and
					// the fill becomes a quarter of the bar width.
					float rate = (float)m_updateStateMvo.m_currentUncompressSize / (float)m_updateStateMvo.m_totalUncompressSize;
					
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        m_updateTipsLabel.text = isShowLoadText ? string.Format("正在為您檢查資源更新{0}%{1}", (int)(rate * 100), DotStr[dotNum]) : string.Empty;
                    }
                    else 
                    {
                        m_updateTipsLabel.text = string.Format("正在解壓資源{0}%{1}", (int)(rate * 100), DotStr[dotNum]);
                    }

					m_updateProgressLabel.text = string.Empty;
					m_updateProgressSprite.width = (int)(rate * m_intBarW);
				break;

				case UpdateState.UpdateEnd:
				{
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        m_updateTipsLabel.text = isShowLoadText ? string.Format("檢查完成，已是最新版本{0}", DotStr[dotNum]) : string.Empty;
                    }
                    else
                    {
                        m_updateTipsLabel.text = string.Format("檢查完成，加載配置中(不消耗流量){0}", DotStr[dotNum]);
                    }
					m_updateProgressLabel.text = string.Empty;
					m_updateProgressSprite.width = 0;
				}
				break;
					
				// CloseView deactivates the object, so Update stops running after this case.
				case UpdateState.End:
					CloseView();
				break;
				// These loading stages change only the texts; the fill keeps whatever width it had
				// last.
				case UpdateState.LoadDll:
					m_updateTipsLabel.text = string.Format("加載代碼庫配置{0}", DotStr[dotNum]);
					m_updateProgressLabel.text = string.Empty;
				break;

				case UpdateState.LoadDll2:
					m_updateTipsLabel.text = string.Format("實例化代碼庫配置{0}", DotStr[dotNum]);
					m_updateProgressLabel.text = string.Empty;
				break;
					
				case UpdateState.LoadDll3:
					m_updateTipsLabel.text = string.Format("初始化命名空間{0}", DotStr[dotNum]);
					m_updateProgressLabel.text = string.Empty;
				break;
					
				case UpdateState.LoadDll4:
					m_updateTipsLabel.text = string.Format("增加必要組件{0}", DotStr[dotNum]);
					m_updateProgressLabel.text = string.Empty;
				break;
					
				case UpdateState.MainCSAwake:
					m_updateTipsLabel.text = string.Format("初始化代碼庫配置{0}", DotStr[dotNum]);
					m_updateProgressLabel.text = string.Empty;
				break;
					
				case UpdateState.InitShader:
					m_updateTipsLabel.text = string.Format("初始化圖形配置{0}", DotStr[dotNum]);
					m_updateProgressLabel.text = string.Empty;
				break;
					
				case UpdateState.WrapRegister:
					m_updateTipsLabel.text = string.Format("初始化運行配置{0}", DotStr[dotNum]);
					m_updateProgressLabel.text = string.Empty;
				break;
					
				case UpdateState.LuaStartMain:
					m_updateTipsLabel.text = string.Format("檢查運行環境{0}", DotStr[dotNum]);
					m_updateProgressLabel.text = string.Empty;
				break;
					
				case UpdateState.LuaRequireFirst:
					m_updateTipsLabel.text = string.Format("加載運行配置{0}", DotStr[dotNum]);
					m_updateProgressLabel.text = string.Empty;
				break;
				// Any other state: with no files counted yet it shows checking text, otherwise
				// download sizes and progress.
				default:
					if(m_updateStateMvo.m_totalUpdateCount <= 0)
					{
                        if (Application.platform == RuntimePlatform.Android)
                        {
                            m_updateTipsLabel.text = isShowLoadText ? string.Format("正在為您檢查資源更新{0}", DotStr[dotNum]) : string.Empty;
                        }
                        else
                        {
                            m_updateTipsLabel.text = string.Format("正在檢查配置{0}", DotStr[dotNum]);
                        }
						m_updateProgressLabel.text = string.Empty;
                        // m_isCheckResources is cleared by the first record, so this fires once
                        // even though Update runs every frame.
                        if (UpdateManager.isUseSDK == true && m_isCheckResources == true)
                        {
                            SetRecordPoint(m_strCheckResources);
                        }
						m_updateProgressSprite.width = 0;
					}else
					{
						// For example, 5242880 of 10485760 bytes done on file 3 of 7 shows
						// "共(5.00M/10.00M)(3/7)".
						m_updateTipsLabel.text = string.Format("共({0}M/{1}M)({2}/{3})",(m_updateStateMvo.m_currentUpdateSize/m_fltRate).ToString("f2") ,(m_updateStateMvo.m_totalUpdateSize/m_fltRate).ToString("f2"),m_updateStateMvo.m_currentUpdateCount,m_updateStateMvo.m_totalUpdateCount);
						
						m_updateProgressLabel.text = string.Format("正在下載資源({0}%)",(int)(m_updateStateMvo.m_currentDownloadPercentages * 100));
						
						// Adds the bytes of the file being downloaded to the bytes of finished
						// files. With 4 MB finished, 1 MB of the current file and 10 MB in total,
						// a 400-pixel bar fills 200 pixels.
						float CurPro = m_updateStateMvo.m_currentUpdateSize + m_updateStateMvo.m_currentBytesDownloaded;
						m_updateProgressSprite.width = (int)(m_intBarW * CurPro * 1.0f / m_updateStateMvo.m_totalUpdateSize);
						if (UpdateManager.isUseSDK == true)
                        {
                            // The sizes are float, so this is the percent of finished files' bytes;
                            // SetRecordPoint rounds it down to its ten.
                            SetRecordPoint(m_strUpdateResources, (int)((m_updateStateMvo.m_currentUpdateSize / m_updateStateMvo.m_totalUpdateSize)*100));
                        }
					}
				break;
			}
		}

        /// <summary>
        /// Both branches send the type, a Unix-seconds time string and the device ID to the SDK
        /// under SET_REC_EVENT; the download branch adds the milestone value. Any other type sends
        /// nothing.
        /// </summary>
        private void SetRecordPoint(string type, int value = 0)
        {
            if (type == m_strCheckResources)
            {
                // Seconds since the Unix epoch in UTC; Convert.ToInt64 rounds the fractional
                // seconds to the nearest whole number.
                TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
                long totalSeconds = Convert.ToInt64(ts.TotalSeconds);
                String time = totalSeconds.ToString();
                m_isCheckResources = false;
                LitJson.JsonData data = new LitJson.JsonData();
                data["type"] = type;
                data["time"] = time;
                data["deviceId"] = PluginSDK.NxSDKInterfaceInit.Instance.GetDeviceId();
                PluginSDK.NxSDKInterfaceInit.Instance.syveMexInvokeMethod(SET_REC_EVENT, data.ToJson());
            }
            else if (type == m_strUpdateResources)
            {
                if (m_checkUpdateDic == null)
                {
                    m_checkUpdateDic = new Dictionary<int, bool>();
                    // The keys are 10, 20, up to 100, all starting as not sent.
                    for (int i = 10; i <= 100; i += 10)
                    {
                        m_checkUpdateDic.Add(i, false);
                    }
                }
                // A value of 10 or more is rounded down to its ten, so 37 reports 30, and each ten
                // from 10 to 100 is reported at most once because it is marked true in the
                // dictionary. Values below 10 are ignored.
                if (value >= 10)
                {
                    value = value - value % 10;
                    if (m_checkUpdateDic.ContainsKey(value))
                    {
                        if (m_checkUpdateDic[value] == false)
                        {
                            m_checkUpdateDic[value] = true;
                            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
                            long totalSeconds = Convert.ToInt64(ts.TotalSeconds);
                            String time = totalSeconds.ToString();
                            LitJson.JsonData data = new LitJson.JsonData();
                            data["type"] = type;
                            data["value"] = value;
                            data["time"] = time;
                            data["deviceId"] = PluginSDK.NxSDKInterfaceInit.Instance.GetDeviceId();
                            PluginSDK.NxSDKInterfaceInit.Instance.syveMexInvokeMethod(SET_REC_EVENT, data.ToJson());
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Does nothing when the label is already in the requested state. Both branches set the
		/// same position, so only the pivot differs.
		/// </summary>
		private void SetUpdateProgressPivot(bool isLeft = false)
		{
			if(m_isUpdateProgressLeft != isLeft)
				m_isUpdateProgressLeft = isLeft;
			else
				return;
			if(isLeft)
			{
				m_updateProgressLabel.transform.localPosition = new Vector3(-112f, 48f, 0f);
				m_updateProgressLabel.pivot = UIWidget.Pivot.Left;
			}
			else
			{
				m_updateProgressLabel.transform.localPosition = new Vector3(-112f, 48f, 0f);
				m_updateProgressLabel.pivot = UIWidget.Pivot.Center;
			}
		}

        /// <summary>
        /// Reads data.LoadingBar from the JSON. "1", or a missing key, shows the bar at full alpha
        /// with the under sprite at 0.58 and shows the tip text; any other value makes all three
        /// sprites transparent and empties the Android tip texts.
        /// </summary>
        public void GotInitJsonData(LitJson.JsonData jd) 
        {
            LitJson.JsonData data = jd["data"];
            // JsonData implements IDictionary, so Contains checks for the key without indexing a
            // key that is not there.
            if ((data as IDictionary).Contains("LoadingBar"))
            {
                string loadingBar = (string)data["LoadingBar"];
                if (loadingBar == "1")
                {
                    m_updateProgressSprite.color = new Color(1f, 1f, 1f, 1f);
                    m_bgProgressSprite.color = new Color(1f, 1f, 1f, 1f);
                    m_bgUnderSprite.color = new Color(1f, 1f, 1f, 0.58f);
                    isShowLoadText = true;
                }
                else {
                    m_updateProgressSprite.color = new Color(1f, 1f, 1f, 0f);
                    m_bgProgressSprite.color = new Color(1f, 1f, 1f, 0f);
                    m_bgUnderSprite.color = new Color(1f, 1f, 1f, 0f);
                    isShowLoadText = false;
                }
            }
            else
            {
                m_updateProgressSprite.color = new Color(1f, 1f, 1f, 1f);
                m_bgProgressSprite.color = new Color(1f, 1f, 1f, 1f);
                m_bgUnderSprite.color = new Color(1f, 1f, 1f, 0.58f);
                isShowLoadText = true;
            }
        }

		/// <summary>
		/// Records the 100 milestone, which does nothing if it was already sent, and does not check
		/// the SDK flag. Then it hides the view and runs the close callback once.
		/// </summary>
		public void CloseView()
		{
            SetRecordPoint(m_strUpdateResources, 100);
			this.gameObject.SetActive(false); 
			if(_closeCallack != null) 
			{_closeCallack();_closeCallack = null;}
		}
        /// <summary>
        /// Reactivating resumes Update; if the state is still End, the next frame closes the view
        /// again.
        /// </summary>
        public void OpenView()
        {
            this.gameObject.SetActive(true); 
        }
	    /// <summary>
	    /// Unity calls this when the view's objects are destroyed. It clears texture, atlas and
	    /// font references, then unloads unused assets and forces a garbage collection.
	    /// </summary>
	    private void OnDestroy()
		{
            // Also records 100, which does nothing if CloseView already sent it for this instance.
            SetRecordPoint(m_strUpdateResources, 100);
			m_texBg.mainTexture = null;
			m_bgProgressSprite.atlas = null;
			m_updateProgressSprite.atlas = null;
			m_updateTipsLabel.trueTypeFont = null;
			m_updateProgressLabel.trueTypeFont = null;
			m_bgUnderSprite.atlas = null;
			// The references are cleared first so that UnloadUnusedAssets can free the texture,
			// atlas and font.
			Resources.UnloadUnusedAssets();
			GC.Collect();
		}
	}

}
