/*
 * Sends HTTP requests to the game server one at a time and routes each reply to a named callback.
 * RegisterCall puts a single request at the front of _processQueue, and When appends a batch whose
 * replies are collected by index. StartProcessing runs each queued SendRequest to completion while
 * the connection flag is set. SendRequest builds the form, sends it with the stored cookie, cleans
 * nulls out of JSON, reports server errors and calls back through RENROFENEvent. A thrown request
 * exception saves the request, clears the flag and starts CheckInternetConnection, which probes
 * until the server answers and then puts the saved request back at the front.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


public class ServerConnection : RENROFENBehaviour
{
#region members

	private string _serverURL = "https://www.play-server.example";
	private string _cookie = string.Empty;
	private string _openURL = string.Empty;
	/// <summary>
	/// Pending request coroutines: RegisterCall and the reconnect replay add to the front, and When
	/// appends to the back.
	/// </summary>
	private Queue<IEnumerator> _processQueue = new Queue<IEnumerator>();
	private Queue<IEnumerator> _processWhenQueue = new Queue<IEnumerator>();
	/// <summary>
	/// One URL for each batch request still outstanding; the batch callback fires when this becomes
	/// empty.
	/// </summary>
	private Queue<string> _whenQueue = new Queue<string>();
	/// <summary>
	/// Replies of the current batch, keyed by completion order as counted by _queueIndex.
	/// </summary>
	private Dictionary<int, string> _whenResult = new Dictionary<int, string>(); 
	private int _queueIndex;
	/// <summary>
	/// While this is false, StartProcessing takes no new request from the queue.
	/// </summary>
	private bool  _isConnected = true;
	
	/// <summary>
	/// The _lost fields hold the last request that threw, so CheckInternetConnection can resend it.
	/// </summary>
	private string _lostURI = string.Empty;
	private string _lostHttpType = string.Empty;
	private string _lostFunctName = string.Empty;
	private Dictionary<string, string> _lostPost_form = new Dictionary<string, string>();
	private string _lostUpdateWorldData = string.Empty;
	private object[] _lostAdditionalData;
	/// <summary>
	/// The last processed reply text, shared between requests; this is the value passed to the
	/// callbacks.
	/// </summary>
	private string _jsonResult = string.Empty;
	
	/// <summary>
	/// Replies are processed only when _currentScene, taken at the last RegisterCall, equals this
	/// value, which is set from outside.
	/// </summary>
	private string _sceneWithCall = string.Empty;
	private string _currentScene = string.Empty;
#endregion

#region get/set methods
	public string pServerURL
	{
		get {
			return _serverURL;
		}
		set {
			_serverURL = value;
		}
	}
	
	public bool pConnection {
		get {
			return _isConnected;
		}
		set {
			_isConnected = value;
		}
	}
	
	public string pLostURI
	{
		get {
			return _lostURI;
		}
		set {
			_lostURI = value;
		}
	}
	
	public string pLostHttpType
	{
		get {
			return _lostHttpType;
		}
		set {
			_lostHttpType = value;
		}
	}
			
	public string pLostFunctName
	{
		get {
			return _lostFunctName;
		}
		set {
			_lostFunctName = value;
		}
	}	
	
	public string pSceneWithCall
	{
		get {
			return _sceneWithCall;
		}
		set {
			_sceneWithCall = value;
		}
	}
	
#endregion

#region MonoBehaviour
	
	protected void Awake()
	{
		StartCoroutine(StartProcessing());
		StartCoroutine(StartWhenProcessing());
	}
#endregion	

	/// <summary>
	/// Each dequeued request is awaited before the next is taken, so requests never overlap and a
	/// slow request holds back everything behind it.
	/// </summary>
	IEnumerator StartProcessing()
	{
		while (true)
		{
			if (_processQueue.Count > 0	&& _isConnected) 
			{
				yield return StartCoroutine(_processQueue.Dequeue());
			}
			else 
			{
				StopCoroutine("StartProcessing");	
				yield return null;
			}
		}
	}
		
	IEnumerator StartWhenProcessing()
	{
		while (true)
		{
			if (_processWhenQueue.Count > 0 && _isConnected) 
			{
				yield return StartCoroutine(_processWhenQueue.Dequeue());
			}
			else 
			{
				StopCoroutine("StartWhenProcessing");	
				yield return null;
			}
		}
	}

	/// <summary>
	/// Appends one POST per entry behind any pending requests and resets the batch result. Example:
	/// with two entries that both answer 200, the callback receives {0: first reply, 1: second
	/// reply} once.
	/// </summary>
	public void When(List<When> WhenQueue, string functName, params object[] o)
	{
		_queueIndex = 0;
		_whenResult.Clear();
		Aperture.AotSafe.ForEach<When>(WhenQueue, delegate(When tmpWhen) {
			_whenQueue.Enqueue(tmpWhen.url);
			_processQueue.Enqueue(SendRequest(tmpWhen.url, "POST" ,functName, CopyForm(tmpWhen.post_form), tmpWhen.button ,string.Empty, true, o));	
		});
	}
	
	/// <summary>
	/// Records the current scene for the scene check in SendRequest and puts the request ahead of
	/// every waiting one, so the newest single call runs next.
	/// </summary>
	public void RegisterCall(string uri, string httpType, string functName, Dictionary<string, string> post_form = null, RENROFENButton button = null, string UpdateWorldData = "", params object[] o)
	{
		_currentScene = Application.loadedLevelName;
		IEnumerator request = SendRequest(uri, httpType, functName, CopyForm(post_form), button, UpdateWorldData,false,o);

		if (!_processQueue.Contains(request))
			{
					// The queue is rebuilt to prepend: the current items are saved, the new
					// request is enqueued first, and the saved items are put back in their order.
					Queue<IEnumerator> tempQueue = new Queue<IEnumerator>(_processQueue.ToArray());
					_processQueue.Clear();
					_processQueue.Enqueue(request);
					foreach(IEnumerator item in tempQueue)
					{
					_processQueue.Enqueue(item);
					}

			}
		
	}
	
	/// <summary>
	/// The form as it is when the request is queued: callers reuse and clear their forms before the
	/// queue reaches the request.
	/// </summary>
	static Dictionary<string, string> CopyForm(Dictionary<string, string> post_form)
	{
		return post_form == null ? null : new Dictionary<string, string>(post_form);
	}

	/// <summary>
	/// Runs one request as a coroutine; QueueType true marks a When batch entry, whose reply goes
	/// into _whenResult instead of straight to the callback.
	/// </summary>
	IEnumerator SendRequest(string Url, string Method, string CallBackFunction, Dictionary<string,string> post_form = null, RENROFENButton button = null, string UpdateWorldData = "", bool QueueType = false, params object[] o)
	{
		
		WWWForm FormData = new WWWForm();
		if (post_form != null) 
		{	
			foreach (var post_arg in post_form)
			{
				FormData.AddField(post_arg.Key, post_arg.Value);
			}
		}

		HTTP.Request httpRequest = null;

		int responseStatus = 0;
		string responseTxt = string.Empty;
		byte[] response_bytes = null;
		// Only POST and GET, in any case, build a request; POST carries the form fields and GET
		// sends none.
		if (Method.ToUpper() == "POST" || Method.ToUpper() == "GET")
		{

			if(Method.ToUpper() == "POST"){
				if(FormData == null) {
					FormData = new WWWForm();	
					FormData.AddField("","");
				}
				httpRequest = new HTTP.Request(_serverURL + Url, FormData) ;
				
			}else{
				httpRequest = new HTTP.Request(Method.ToUpper(), _serverURL + Url);
				
			}

			httpRequest.timeout = 7000.0f;
			httpRequest.acceptGzip = true;
			httpRequest.useCache = false;
			httpRequest.enableCookies = true;
			httpRequest.headers.Set("Accept-Encoding", "gzip, deflate");
			// The Cookie header sends _cookie, which stays empty until the first 200 reply fills
			// it.
			httpRequest.headers.Set("Cookie", _cookie);
			httpRequest.headers.Add("X-Requested-With", "XMLHttpRequest");

		} 


		yield return httpRequest.Send();

	
				// When the scene check fails, the reply is discarded, but a batch entry is still
				// removed from _whenQueue.
				if (_currentScene == _sceneWithCall)
				 {
			
					if ( httpRequest.exception != null)
					{	
						// we want to continue but we have a few seconds window of 
						// previous data
						_dontDestroy.HandleErrors("gui_alert_timeout", "error", "error_main_headline");
						
						// The failed request is saved with its callback and data, and the flag is
						// cleared, so queued requests wait until CheckInternetConnection replays
						// this one.
						_isConnected = false;
						_lostURI = Url;
						_lostHttpType = Method;
						_lostFunctName = CallBackFunction;
						_lostPost_form = post_form;
						_lostUpdateWorldData = UpdateWorldData;
						_lostAdditionalData = o;			

						StartCoroutine(CheckInternetConnection(QueueType));	
						
					} else {

						response_bytes = httpRequest.response.Bytes;
						responseTxt = System.Text.Encoding.UTF8.GetString(response_bytes);
						responseStatus = httpRequest.response.status;	
						
						if(responseStatus == 200) 
						{


							
							if(_cookie == string.Empty)
							{
								List<string> cookies = httpRequest.headers.GetAll("Cookie");
								// Taken once from the first Cookie header on the request object,
								// then sent with every later request.
								_cookie = cookies[0];			
							}
							
							// Check for JSON response
							if (responseTxt.Trim() != "true" && responseTxt.Trim() != "false" && responseTxt.Trim() != string.Empty)
							{

								// Null values after a colon, comma or [ and before a comma, ] or }
								// become empty strings, and "-null" is masked during the replace
								// and restored afterwards. Example: {"a":null,"b":[null]} becomes
								// {"a":"","b":[""]}.
								_jsonResult = responseTxt.Replace("-null", "-n-u-l-l");
								_jsonResult = Regex.Replace(_jsonResult, "(?<=[:,\\[]\\s*)null(?=\\s*[,\\]}])", "\"\"");
								_jsonResult = _jsonResult.Replace("-n-u-l-l" , "-null");
								
								// Check for ErrorPage HTML (has only true or false in DOCTYPE)
								if(_jsonResult.ToLower().IndexOf("doctype") == -1) 
								{
									// Pages containing "doctype" skip parsing, but their text
									// still reaches the callback as _jsonResult.
									try
									{
										JToken parsedResult = JToken.Parse(_jsonResult);

		 								//if error, handle error via ErrorList (/Assets/JS/Ressources)
		 								if(parsedResult.SelectToken("status") != null && parsedResult.SelectToken("status").ToString().Trim() == "error") 
										{
											// A reply with status "error" shows the localized
											// message for "error_" plus its code, and the callback
											// is still called afterwards.
											_dontDestroy.HandleErrors("error_" + parsedResult.SelectToken("code").ToString(), "error", "error_main_headline");
										}
		 									
		 								//write to WorldData
		 								if(UpdateWorldData != string.Empty && _dontDestroy.pWorld.worldData[UpdateWorldData] != null) 
										{
			 								// The reply replaces a world data entry only when that
			 								// key already holds a value.
			 								_dontDestroy.pWorld.worldData[UpdateWorldData] = parsedResult;
										} 
									}
									catch(Exception e)
									{
										//Can't parse data -> possible error
			 							Debug.LogError("Can't parse result to JToken - " + e.ToString());
									}
								}							

							} else if(responseTxt.Trim() == "true" || responseTxt.Trim() == "false" || responseTxt.Trim() == string.Empty) {
								
								// Check for true/false response or empty string		
								if (responseTxt.Trim() == string.Empty) _jsonResult = "false";
								else _jsonResult = responseTxt.ToLower();
							}
							
							
							if(QueueType) 
							{
								// Batch replies are stored under the next index, and the whole
								// dictionary goes to the callback through Then only after the last
								// URL has left _whenQueue.
								_whenResult.Add(_queueIndex, _jsonResult);
								_queueIndex++;
								_whenQueue.Dequeue();

								if (_whenQueue.Count == 0 && CallBackFunction != string.Empty)
								{
									if(button == null)
									{
										// Without a button, a fresh RENROFENEvent on the shared
										// event table runs the callback; otherwise the button's
										// own event does.
										RENROFENEvent eventTable = new RENROFENEvent(RENROFENBehaviour._dontDestroy.pEventTable);
										eventTable.Then(CallBackFunction, _whenResult, o);
										
									} else {										
										button.pRenrofenEvent.Then(CallBackFunction, _whenResult, o);
									}
								}
								
								
							} else {

							 	if(CallBackFunction != string.Empty)
							 	{
								 	if(button == null)
									{
										RENROFENEvent eventTable  = new RENROFENEvent(RENROFENBehaviour._dontDestroy.pEventTable);
									
										// A single request passes its reply string to the callback
										// through RootEvent.
										eventTable.RootEvent(CallBackFunction, _jsonResult, o);
									} else {
										button.pRenrofenEvent.RootEvent(CallBackFunction, _jsonResult, o);
	
									}
								}
							}
						}
						else 
						{	
							// Any status other than 200 records the URL for HandleState, which
							// chooses and shows the message, and no callback follows except in the
							// case below.
							_openURL = Url;
							if(QueueType) _whenQueue.Dequeue();
							HandleState(responseStatus);
						
							// 302 and 401 drop every pending request. A failed /game/start then
							// gets "false" through its callback, and any other URL returns to the
							// main menu after 3 seconds.
							if (responseStatus == 302 || responseStatus == 401)
							{
								_processQueue.Clear();
								_whenQueue.Clear();
								
								if(Url != "/game/start") {
									Invoke("CancelAppAndGoToMainMenu", 3.0f);
								}else {
									RENROFENEvent eventTable = new RENROFENEvent(RENROFENBehaviour._dontDestroy.pEventTable);
									eventTable.RootEvent(CallBackFunction, "false", o);
								}
							}
						}

					}
							
		} else if(QueueType) _whenQueue.Dequeue();

			
	}

	/// <summary>
	/// Maps a status to a localized message key. The switch picks a generic key, and a non-empty
	/// localized "server_error_&lt;status&gt;" text overrides it and sets the headline. Example:
	/// 404 uses server_error_404 either way, with the headline only if that text exists.
	/// </summary>
	void HandleState(int status)
	{
		string message = string.Empty;		
		string headline = string.Empty;	
		
		if (status == 302 || status == 401)
		{		
			_processQueue.Clear();
		}		
		if(status != 200) 
		{
			switch (status)
			{
				case 0: // ABORT
					message = "gui_alert_abort";
					break;
				
				case 302: // enforced_logout
					message = "gui_alert_wait_till_refresh";
					break;	
					
				case 404: // NOT_FOUND
					message = "server_error_404";
					break;
				
				case 408: // GATEWAY_TIMEOUT
					message = "gui_alert_timeout";
					break;

				case 500: // INTERNAL_SERVER_ERROR (PARSE ERROR)	
					message = "gui_alert_parseerror";
					break;
				
				case 503: // SERVICE_UNAVAILABLE
					message = "gui_alert_no_response";
					break;

				default: 
					message = "gui_alert_unknown";
					break;
			}
		}

		if(_dontDestroy.pLocalizedText.GetLocalizedLabel("server_error_" + status) != string.Empty) 
		{
			headline = "error_main_headline";
			message = "server_error_"  + status;
		}
		
		// Nothing is shown for /game/start; the timeout and no-response keys go to HandleTimeout,
		// and all others go to HandleErrors with a headline that may be empty.
		if(_openURL != "/game/start")
		{
			if(message == "gui_alert_timeout" || message == "gui_alert_no_response")
			{
				_dontDestroy.HandleTimeout();
				
			} else 
			{
				_dontDestroy.HandleErrors(message, "error", headline);
			}
		}
				
		
	}
	
	/// <summary>
	/// When a game is running, stops five interval functions and flushes world properties; then
	/// marks the automatic logout and loads scene 1.
	/// </summary>
	void CancelAppAndGoToMainMenu()
	{
		if(_dontDestroy.pInitGame != null) 
		{
			_dontDestroy.pInitGame.UnregisterIntervalFunction("GetMyLastUpdated");
			_dontDestroy.pInitGame.UnregisterIntervalFunction("GetQuestStats");
			_dontDestroy.pInitGame.UnregisterIntervalFunction("ClearCachedData");
			_dontDestroy.pInitGame.UnregisterIntervalFunction("ResetGraphHistory");
			_dontDestroy.pInitGame.UnregisterIntervalFunction("HandleNetworkCache");
			
			_dontDestroy.pWorld.FlushProperties();			
		}
		
		
		
		_dontDestroy.autoLogedOut = true;
		Application.LoadLevel(1);		
	}
	
	/// <summary>
	/// Counts down in the error window label once per second by restarting itself with start minus
	/// one, and ends at 0 or when the window is gone. Example: start 3 shows "... 3", "... 2", "...
	/// 1".
	/// </summary>
	IEnumerator SetRefreshCountdown(int start = 3, string original_txt = "")
	{
		GameObject error_window = GameObject.Find("ErrorWindow"); 
		if (error_window != null && start > 0) 
		{
			UILabel label = error_window.transform.Find("inner").GetComponentInChildren<UILabel>();
			label.text = _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_alert_timeout") +" ... " + (start);
			yield return new WaitForSeconds(1.0f);
			start--;
			StartCoroutine(SetRefreshCountdown(start, original_txt));
		}		
	}
	
	/// <summary>
	/// Probes the server with a HEAD request for the current language file until it succeeds;
	/// gather is passed on so that a replayed batch entry stays a batch entry.
	/// </summary>
	public IEnumerator CheckInternetConnection(bool gather)
	{		
		HTTP.Request headRequest = null;
		
		GameObject error_window = GameObject.Find("ErrorWindow");
		if (error_window != null) 
		{
			UILabel label = error_window.transform.Find("inner").GetComponentInChildren<UILabel>();
			label.text = _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_alert_timeout");
			
		} else {
			_dontDestroy.HandleErrors("gui_alert_timeout", "error", "error_main_headline");
		}
		
		headRequest = new HTTP.Request("HEAD", _serverURL + "/js/lang_gui/gui_lang_" + _dontDestroy.pLanguage + ".json"); 
		headRequest.timeout = 7000.0f;		
		headRequest.enableCookies = true;
		headRequest.headers.Add("X-Requested-With", "XMLHttpRequest");
		

		yield return headRequest.Send();
						
		// On failure the flag stays false, the countdown runs and the probe repeats after 3
		// seconds, with no limit on retries.
		if (headRequest.exception != null) {
			_isConnected = false;
			StartCoroutine(SetRefreshCountdown());

			// wait for user to finish a timeout call
			yield return new WaitForSeconds(3.0f); 
			
			StartCoroutine(CheckInternetConnection(gather));			
			
		} else {
			// fire continues which are on pause now
			_dontDestroy.pEventTable.pGoing_to_reload = false;
			// Puts the replayed request ahead of the requests still waiting.
			Queue<IEnumerator> tempQueue = new Queue<IEnumerator>(_processQueue.ToArray());
			_processQueue.Clear();
			// The replay has no button, so its callback runs on a new RENROFENEvent for the event
			// table.
			_processQueue.Enqueue(SendRequest(_lostURI, _lostHttpType, _lostFunctName, _lostPost_form, null, _lostUpdateWorldData, gather, _lostAdditionalData));	
			foreach(IEnumerator item in tempQueue)
			{
				_processQueue.Enqueue(item);
			}
			if (error_window != null) 
			{	
				Destroy(error_window);
			}
			// The flag is set only after the replay already sits at the front of the queue.
			_isConnected = true;
		}
	}
}
