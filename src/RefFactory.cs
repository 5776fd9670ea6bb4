using System;
using System.Collections;
using System.Collections.Generic;
using Commons;
using Facebook.Unity;
using Tasks;
using UniSeks.Utilities;
using UnityEngine;
//using FairyGarden.Utils;

public class RefFactory
{
  public static readonly Config.Platform Platform = Config.Platform.android;
  public const string APPLICATION_ID = "fk";
  public const string STAT_APPLICATION_ID = "fablekingdom";

  public const int PING_PERIOD = 3000;
  public const int PING_MAX_PERIOD = 260000;
  public const int PING_STAT_PERIOD = 60000;
  public const int PING_TIMEOUT = 3000;

  public const string APP_SERVER_THREAD = "appsrv";
  public const string STAT_SERVER_THREAD = "statsrv";

  public const int AFTER_STORAGE_PUT_DO_NOTHING = 0;
  public const int AFTER_STORAGE_PUT_DO_PART_2 = 1;

  //=============== MESSAGES ===============
  public class StatMessages
  {
    internal const string NAME = "stats.json";

    private readonly List<string> NullLoginSupported;
    private readonly ArrayList StatsBatch;

    public StatMessages()
    {
      NullLoginSupported = new List<string>();
      NullLoginSupported.Add(AppServer.StatMsgType.START_LOADING.ToString());
      NullLoginSupported.Add(AppServer.StatMsgType.STOP_LOADING.ToString());
      StatsBatch = new ArrayList();
    }

    public static Config.Platform Platform
    {
      get { return Config.Platform.android; }
    }

    public void AddStatMessage(Dictionary<string, object> statMsg)
    {
      lock (statsLock)
      {
        StatsBatch.Add(statMsg);
      }
    }

    public void AddStatMessages(ArrayList statMsgs)
    {
      lock (statsLock)
      {
        StatsBatch.AddRange(statMsgs);
      }
    }

    public ArrayList PreparedForSent(string applicationId, string playerId)
    {
      ArrayList readyToSend = null;

      string platform = Platform.ToString();
      lock (statsLock)
      {
        readyToSend = new ArrayList(StatsBatch.Count);
        for (int i = StatsBatch.Count - 1; i >= 0; i--)
        {
          Dictionary<string, object> statMsg = StatsBatch[i] as Dictionary<string, object>;
          if (statMsg != null)
          {
            if (!string.IsNullOrEmpty(playerId) ||
                NullLoginSupported.IndexOf(statMsg.GetString("type")) != -1)
            {
              statMsg["login"] = playerId;
              statMsg["app"] = applicationId;
              statMsg["net"] = platform;
              readyToSend.Add(statMsg);
              StatsBatch.RemoveAt(i);
            }
          }
          else
          {
            StatsBatch.RemoveAt(i);
          }
        }
      }

      return readyToSend;
    }

    internal void LoadStats(ArrayList statsArray)
    {
      if (statsArray != null)
      {
        lock (statsLock)
        {
          for (int i = statsArray.Count - 1; i >= 0; i--)
          {
            Dictionary<string, object> statMsg = statsArray[i] as Dictionary<string, object>;
            if (statMsg != null &&
                statMsg.ContainsKey("type") &&
                statMsg.ContainsKey("date"))
            {
              Dictionary<string, object> restoredStatMsg = new Dictionary<string, object>(statMsg.Count);

              Dictionary<string, object>.Enumerator restoreEnumerator = statMsg.GetEnumerator();
              while (restoreEnumerator.MoveNext())
              {
                string attrName = restoreEnumerator.Current.Key;
                object attrValue = restoreEnumerator.Current.Value;
                switch (attrName)
                {
                  case "type":
                    if (attrValue is double)
                    {
                      restoredStatMsg[attrName] = ((AppServer.StatMsgType) Convert.ToInt32((double) attrValue))
                        .ToString();
                    }
                    else
                    {
                      restoredStatMsg[attrName] = attrValue;
                    }
                    break;
                  case "date":
                    restoredStatMsg[attrName] = Convert.ToInt64(attrValue);
                    break;
                  case "duration":
                    restoredStatMsg[attrName] = Convert.ToInt64(attrValue);
                    break;

                    // short names.
                  case "attr":
                    restoredStatMsg["attribute"] = attrValue;
                    break;
                  case "clas":
                    restoredStatMsg["classificator"] = attrValue;
                    break;
                  case "val":
                    restoredStatMsg["value"] = attrValue;
                    break;
                  case "dur":
                    restoredStatMsg["duration"] = Convert.ToInt64(attrValue);
                    break;
                  case "fin":
                    restoredStatMsg["finished"] = attrValue;
                    break;
                  default:
                    restoredStatMsg[attrName] = attrValue;
                    break;
                }
              }

              StatsBatch.Add(restoredStatMsg);
            }
          }
        }
      }
    }

    private ArrayList ExtractStats()
    {
      ArrayList preparedToSave = null;
      lock (statsLock)
      {
        preparedToSave = new ArrayList(StatsBatch.Count);
        for (int i = StatsBatch.Count - 1; i >= 0; i--)
        {
          Dictionary<string, object> statMsg = StatsBatch[i] as Dictionary<string, object>;
          if (statMsg != null)
          {
            Dictionary<string, object> savedStatMsg = new Dictionary<string, object>();

            // removing not identified attributes.
            Dictionary<string, object>.Enumerator savingEnumerator = statMsg.GetEnumerator();
            while (savingEnumerator.MoveNext())
            {
              string attrName = savingEnumerator.Current.Key;
              object attrValue = savingEnumerator.Current.Value;
              switch (attrName)
              {
                case "attribute":
                  savedStatMsg["attr"] = attrValue;
                  break;
                case "classificator":
                  savedStatMsg["clas"] = attrValue;
                  break;
                case "value":
                  savedStatMsg["val"] = attrValue;
                  break;
                case "duration":
                  savedStatMsg["dur"] = Convert.ToInt64(attrValue);
                  break;
                case "finished":
                  savedStatMsg["fin"] = attrValue;
                  break;

                  // identification attributes to remove.
                case "app":
                  break;
                case "login":
                  break;
                case "net":
                  break;

                case "type":
                  savedStatMsg[attrName] = (int) Enum.Parse(typeof (AppServer.StatMsgType), attrValue as string);
                  break;

                default:
                  savedStatMsg[attrName] = attrValue;
                  break;
              }
            }

            preparedToSave.Add(savedStatMsg);
          }
        }
      }
      return preparedToSave;
    }

    internal void writeStatsSave(string savePath)
    {
      Exception savedException = null;
      if (!string.IsNullOrEmpty(savePath))
      {
        ArrayList preparedToSave = ExtractStats();

        lock (statsSavingLock)
        {
          try
          {
            using (var writer = new System.IO.StreamWriter(savePath))
            {
              var encoder = new StreamingJsonEncoder();
              bool success = encoder.Encode(preparedToSave, writer);
              if (!success)
              {
                savedException = new Exception("Cannt json encode client stats");
              }
              writer.Flush();
            }
          }
          catch (Exception ex)
          {
            savedException = ex;
          }
        }
      }
      else
      {
        savedException = new Exception("[Networking] Failed to save");
      }

      if (savedException != null)
      {
        MainGame.RefFactory.SendException(savedException);
      }
    }

    internal bool StatsBatchSizeLessThan(int statsBatchMaxSize)
    {
      lock (statsLock)
      {
        return StatsBatch.Count < statsBatchMaxSize;
      }
    }

    internal int StatsBatchSize()
    {
      lock (statsLock)
      {
        return StatsBatch.Count;
      }
    }

    private static object statsLock = new object();
    private static object statsSavingLock = new object();
  }

  public class ErrorMessages
  {
    public const string NAME = "logs.json";

    private readonly Dictionary<string, Dictionary<string, object>> Errors = new Dictionary<string, Dictionary<string, object>>();

    public ErrorMessages()
    {
    }

    public void AddErrorMessage(string applicationVersion, Exception exc, string localSave)
    {
      string log = exc.ToString();
      string hashSum = GJCommons.MD5Sum(log);

      Dictionary<string, object> logRecord = new Dictionary<string, object>
      {
        {"appVersion", applicationVersion},
        {"time", GJCommon.GetNowTimestampInMilliseconds()},
        {"log", log}
      };
      if (localSave != null)
      {
        logRecord["save"] = localSave;
      }

      lock (errorsLock)
      {
        if (!Errors.ContainsKey(hashSum) || !Errors[hashSum]["appVersion"].Equals(applicationVersion))
        {
          Errors[hashSum] = logRecord;
        }
      }
    }

    public Dictionary<string, object> GetNextError(string applicationVersion, ref bool needSave)
    {
      Dictionary<string, object> result = null;
      lock (errorsLock)
      {
        if (Errors.Count > 0)
        {
          var tmpHashes = new string[Errors.Keys.Count];
          Errors.Keys.CopyTo(tmpHashes, 0);
          for (int i = tmpHashes.Length - 1; i >= 0; i--)
          {
            var hsh = tmpHashes[i];
            var w = Errors[hsh];
            if (w != null && !w.ContainsKey("sended"))
            {
              var hashSum = GJCommons.MD5Sum(w["log"] as string);
              if (hsh == hashSum)
              {
                return w;
              }
              else
              {
                needSave = true;
                Errors[hashSum] = new Dictionary<string, object>
                                  {
                                    {"appVersion", applicationVersion},
                                    {"sended", true}
                                  };
                Errors.Remove(hsh);
              }
            }
          }
        }
      }

      return result;
    }

    public void SetErrorAsSended(string excId, string appVersion)
    {
      Dictionary<string, object> markAsSended = new Dictionary<string, object>
                                                {
                                                  {"sended", true},
                                                  {"appVersion", appVersion}
                                                };

      lock (errorsLock)
      {
        if (Errors.ContainsKey(excId))
        {
          Errors[excId] = markAsSended;
        }
      }
    }

    public bool ShrinkOldErrors(string applicationVersion)
    {
      Dictionary<string, Dictionary<string, object>> actualErrors = new Dictionary<string, Dictionary<string, object>>(Errors.Count);
      lock (errorsLock)
      {
        int oldCount = Errors.Count;
        Dictionary<string, Dictionary<string, object>>.Enumerator actualErrorsEnumerator = Errors.GetEnumerator();
        while (actualErrorsEnumerator.MoveNext())
        {
          string hash = actualErrorsEnumerator.Current.Key;
          Dictionary<string, object> error = actualErrorsEnumerator.Current.Value;
          if (error != null && !error.ContainsKey("sended") && applicationVersion.Equals(error["appVersion"]))
          {
            actualErrors.Add(hash, error);
          }
        }

        Errors.Clear();
        actualErrorsEnumerator = actualErrors.GetEnumerator();
        while (actualErrorsEnumerator.MoveNext())
        {
          Errors[actualErrorsEnumerator.Current.Key] = actualErrorsEnumerator.Current.Value;
        }

        return oldCount > 0 && oldCount != Errors.Count;
      }
    }

    public Dictionary<string, Dictionary<string, object>> ExtractErrors()
    {
      lock (errorsLock)
      {
        return new Dictionary<string, Dictionary<string, object>>(Errors);
      }
    }

    public void LoadErrors(Dictionary<string, Dictionary<string, object>> errs)
    {
      if (errs != null)
      {
        lock (errorsLock)
        {
          Dictionary<string, Dictionary<string, object>>.Enumerator errEnumerator = errs.GetEnumerator();
          while (errEnumerator.MoveNext())
          {
            string hash = errEnumerator.Current.Key;
            if (errEnumerator.Current.Value != null)
            {
              Errors[hash] = errEnumerator.Current.Value;
            }
          }
        }
      }
    }

    public void writeLogsSave(string savePath)
    {
      Exception savedException = null;
      if (!string.IsNullOrEmpty(savePath))
      {
        Dictionary<string, Dictionary<string, object>> preparedToSave = ExtractErrors();

        lock (errorsSavingLock)
        {
          try
          {
            using (var writer = new System.IO.StreamWriter(savePath))
            {
              var encoder = new StreamingJsonEncoder();
              bool success = encoder.Encode(preparedToSave, writer);
              if (!success)
              {
                savedException = new Exception("Cannt json encode client logs");
              }
              writer.Flush();
            }
          }
          catch (Exception ex)
          {
            savedException = ex;
          }
        }
      }
      else
      {
        savedException = new Exception("[Networking] Failed to save errors");
      }

      if (savedException != null)
      {
        MainGame.RefFactory.SendException(savedException);
      }
    }

    private static object errorsLock = new object();
    private static object errorsSavingLock = new object();
  }

  public enum NetworkStatus
  {
    Connecting,
    Up,
    Down
  };

  //=============== PROPERTIES ===============

  public string AppServerUrl = "http://app-dev.fk.example";
  public string CdnUrl = "http://cdn-test.fk.example/images/";

  public readonly Dictionary<string, Action> LoginCompletedInvocation = new Dictionary<string, Action>();
  public Action<NetworkStatus> NetworkStatusChange;

  public string AuthToken;

  public static string devicePrefix;
  private static string deviceVersion;

  private string[] NullLoginSupported;

  public static string DeviceVersion
  {
    get
    {
      if (string.IsNullOrEmpty(deviceVersion))
      {
        string devicedOSString = SystemInfo.operatingSystem;
        if (devicedOSString.IndexOf("Android OS ") != -1)
        {
          devicedOSString = devicedOSString.Replace("Android OS ", string.Empty).Split('/')[0];
        }
        deviceVersion = string.Format("{0}|{1}", devicedOSString, SystemInfo.deviceModel);
        if (deviceVersion.Length > 94)
        {
          deviceVersion = deviceVersion.Substring(0, 94);
        }
        deviceVersion = deviceVersion.Replace("\"", "'");
      }

      if (!string.IsNullOrEmpty(devicePrefix))
      {
        return devicePrefix + deviceVersion;
      }

      return deviceVersion;
    }
  }

  public bool StatsServerOn { get { return GJCommon.GetNowTimestampInMilliseconds() - _statsServerLastPing <= PING_STAT_PERIOD + PING_TIMEOUT; } }
  public bool AppServerOn { get { return GJCommon.GetNowTimestampInMilliseconds() - _appServerLastPing <= nextPingAppServerTime + PING_TIMEOUT; } }
  public bool LoggedIn { get { return _loggedIn; } }
  public static string ApplicationVersion { get; private set; }
  public static NetworkStatus CurrentNetworkStatus { get; private set; }

  //=============== METHODS ===============

  public RefFactory()
  {
    CurrentNetworkStatus = NetworkStatus.Down;
  }

  internal void addStatsMessage(Dictionary<string, object> statMsg, bool sendBatch = false, bool sync = false)
  {
    statMsg["date"] = GJCommon.GetNowTimestampInMilliseconds();
    statMessages.AddStatMessage(statMsg);
    if (sendBatch)
    {
      if (sync)
      {
        string savePath = MainGame.GetPath(StatMessages.NAME);
        statMessages.writeStatsSave(savePath);

        var statsBatchTask = new AppServer.StatsBatchTask();
        statsBatchTask.taskComplete += onStatsBatchSent;
        statsBatchTask.start();
      }
      else
      {
        GJGameEngine.GetMe().CallLater.Push(sendStatsBatch);
      }
    }
    else if (sync)
    {
      string savePath = MainGame.GetPath(StatMessages.NAME);
      statMessages.writeStatsSave(savePath);
    }
    else
    {
      GJGameEngine.GetMe().CallLater.Push(() => { onStatsBatchSent(); });
    }
  }

  private void sendStatsBatch()
  {
    onStatsBatchSent();
  }

  public bool Registered
  {
    get
    {
      return MainGame.player != null && !string.IsNullOrEmpty(MainGame.player.ref_password) && !string.IsNullOrEmpty(MainGame.player.unique_id);
    }
  }

  private void onStatsBatchSent(Tasks.ITask task = null)
  {
    string savePath = MainGame.GetPath(StatMessages.NAME);
    ThreadUtility.QueueAction(() =>
                              {
                                statMessages.writeStatsSave(savePath);
                              });
  }

  #region GIFT METHODS

  public static List<Gift> gifts_to_send = new List<Gift>();
  public static int giftsLeftCount = 100;
  private static bool giftSendInProgress = false;

  public void AddGiftToSend(Gift gf)
  {
    ValneLinLogger.LogWarning(this, "Gifts to send", gifts_to_send.Count);
    for (int i = 0; i < gifts_to_send.Count; i++)
    {
      if (gf.ingame_id == gifts_to_send[i].ingame_id) return;
    }
    gifts_to_send.Add(gf);
    CheckIfNeedToSendGift();
  }

  public void invalidateLogin(ITask task = null)
  {
    _loginInProcess = false;
    if (task is AppServer.LoginTask)
    {
      var loginTask = (task as AppServer.LoginTask);
      loginTask.taskComplete -= onLoginCompleted;
      loginTask.registerRequest -= OnRegisterRequest;
      loginTask.taskFault -= invalidateLogin;
    }
    else if (task is AppServer.PingTask)
    {
      var pingTask = (task as AppServer.PingTask);
      pingTask.taskComplete -= appServerPingComplete;
    }
    ValneLinLogger.LogWarning(this, "invalidateLogin called!");
    _loggedIn = false;
    nextPingAppServerTime = PING_PERIOD;
  }

  private void appServerPingFail(ITask task)
  {
    _pingAppInProgress = false;
  }

  private void statsServerPingComplete(ITask task)
  {
    _pingStatInProgress = false;
    _statsServerLastPing = GJCommon.GetNowTimestampInMilliseconds();
    ChangeNetworkStatus(NetworkStatus.Up);
    if (statMessages.StatsBatchSize() > 0)
    {
      GJGameEngine.GetMe().CallLater.Push(() =>
                                          {
                                            var statsBatchTask = new AppServer.StatsBatchTask();
                                            statsBatchTask.taskComplete += onStatsBatchSent;
                                            statsBatchTask.start();
                                          });
    }
  }

  private void appServerPingComplete(ITask task)
  {
    ValneLinLogger.LogWarning(this, "appServerPingComplete");

    _pingAppInProgress = false;
    _appServerLastPing = GJCommon.GetNowTimestampInMilliseconds();
    nextPingAppServerTime = Math.Min((nextPingAppServerTime << 1), PING_MAX_PERIOD);
    if (ensureAppServerSession())
    {
      GJGameEngine.GetMe().CallLater.Push(OnPingOk);
    }
    ChangeNetworkStatus(NetworkStatus.Up);
  }

  private void OnPingOk()
  {
    BankWindowNew.InternetChecked();
    SocialWindow.InternetChecked();
    CloudStorage.ProcessStack();
  }

  public void AddStatMessages(ArrayList statMsgs)
  {
    statMessages.AddStatMessages(statMsgs);
  }

  public ArrayList StatsPreparedForSent()
  {
    return statMessages.PreparedForSent(
        STAT_APPLICATION_ID,
        MainGame.player != null ? MainGame.player.unique_id : null);
  }

  private bool ensureAppServerSession()
  {
    ValneLinLogger.LogWarning(this, "ensureAppServerSession called");

    if (!Registered)
    {
      _loginInProcess = true;
      AppServer.RegisterLoginSequence loginSequence = new AppServer.RegisterLoginSequence();
      loginSequence.taskComplete += onLoginCompleted;
      loginSequence.taskFault += (ITask t) =>
      {
        _loginInProcess = false;
      };
      loginSequence.start();
      return false;
    }
    else if (!LoggedIn && !_loginInProcess)
    {
      ValneLinLogger.LogWarning(this, "Before login playerId", MainGame.player.unique_id);
      var loginTask = new AppServer.LoginTask();
      loginTask.taskComplete += onLoginCompleted;
      loginTask.registerRequest += OnRegisterRequest;
      loginTask.taskFault += invalidateLogin;
      _loginInProcess = true;
      loginTask.start();
      return false;
    }

    return true;
  }

  void OnRegisterRequest(AppServer.LoginTask task)
  {
    ValneLinLogger.LogWarning(this, "OnRegisterRequest");
    _loginInProcess = false;
    task.registerRequest -= OnRegisterRequest;
    if (MainGame.player != null)
    {
      MainGame.player.ref_password = null;
      MainGame.player.unique_id = null;
      MainGame.player.SaveIdAndPass();
    }
    ensureAppServerSession();
  }

  private void onLoginCompleted(ITask task)
  {
    _loginInProcess = false;
    Debug.Log("Login completed!");
    if (task is AppServer.LoginTask)
    {
      (task as AppServer.LoginTask).registerRequest -= OnRegisterRequest;
      try
      {
        Debug.Log("[MRGS]: id:" + MainGame.player.unique_id + " level:" + MainGame.player.level);
        MRGSFairyKingdom.AuthorizeUser(MainGame.player.unique_id);
      }
      catch
      {
      }
    }
    else
    {
      MRGSFairyKingdom.RegisterNewUser(MainGame.player.unique_id);
    }
    _loggedIn = true;
    Dictionary<string, Action>.ValueCollection vals = LoginCompletedInvocation.Values;
    Action[] invokeKeys = new Action[vals.Count];
    vals.CopyTo(invokeKeys, 0);
    for (int i = 0; i < invokeKeys.Length; i++)
    {
      invokeKeys[i]();
    }
  }

  public void SendException(string text)
  {
    SendException(new Exception(text));
  }

  public void SendException(Exception exc, string additionalString = null)
  {
    errorMessages.AddErrorMessage(ApplicationVersion, exc, additionalString);
    GJGameEngine.GetMe().CallLater.Push(SendNextSavedException);
  }

  private void OnSendExceptionComplete(ITask task)
  {
    exceptionSendInProgress = false;

    string excId = GJCommons.MD5Sum(((AppServer.LogTask) task).logString);
    errorMessages.SetErrorAsSended(excId, ((AppServer.LogTask) task).appVersion);

    task.taskComplete -= OnSendExceptionComplete;

    string savePath = MainGame.GetPath(ErrorMessages.NAME);
    ThreadUtility.QueueAction(() =>
                              {
                                errorMessages.writeLogsSave(savePath);
                              });

    SendNextSavedException();
  }

  private void TryToSendExceptions(NetworkStatus status)
  {
    if (status == NetworkStatus.Up)
    {
      NetworkStatusChange -= TryToSendExceptions;
      SendNextSavedException();
    }
    else if (status == NetworkStatus.Down)
    {
      NetworkStatusChange -= TryToSendExceptions;
      NetworkStatusChange += TryToSendExceptions;
    }
  }

  private void SendNextSavedException()
  {
    if (!exceptionSendInProgress)
    {
      bool needSave = false;
      Dictionary<string, object> exc = errorMessages.GetNextError(ApplicationVersion, ref needSave);
      if (exc != null)
      {
        AppServer.LogTask logTask = new AppServer.LogTask(exc.GetString("log"),
                                                          exc.ContainsKey("save") ? exc.GetString("save") : null,
                                                          this,
                                                          false,
                                                          exc.GetString("appVersion"),
                                                          exc.GetLong("time"));
        logTask.taskComplete += OnSendExceptionComplete;

        logTask.start();
        exceptionSendInProgress = true;
      }

      if (needSave)
      {
        string savePath = MainGame.GetPath(ErrorMessages.NAME);
        ThreadUtility.QueueAction(() =>
                                  {
                                    errorMessages.writeLogsSave(savePath);
                                  });
      }
    }
  }

  public void CheckIfNeedToSendGift()
  {
    ValneLinLogger.LogWarning(this, "CheckIfNeedToSendGift", gifts_to_send.Count);
    if (gifts_to_send.Count > 0 && !giftSendInProgress)
    {
      giftSendInProgress = true;
      var gift = gifts_to_send[0];
      var task = new AppServer.SendGiftTask(gift.ingame_id, gift);
      task.taskComplete += (ITask t) =>
                           {
                             giftSendInProgress = false;
                             gifts_to_send.RemoveAt(0);
                             CheckIfNeedToSendGift();
                           };
      task.taskFault += (ITask t) =>
                        {
                          giftSendInProgress = false;
                        };
      task.start();

      GJStats.LogCustomEvent("FB Social:GiftSend:" + gift.gift_id);
    }
  }

  public void InitConfig(GlobalConfig conf)
  {
    if (PlayerPrefs.HasKey("was_linked"))
    {
      was_linked = PlayerPrefs.GetString("was_linked") == "true";
    }

    ApplicationVersion = conf.Version;

    if (conf.test_server)
    {
      ping_fail_identificator = APPLICATION_ID + "_test";
      AppServerUrl = "http://app-dev.fk.example";
      CdnUrl = "http://cdn-test.fk.example/images/";
    }
    else
    {
      ping_fail_identificator = APPLICATION_ID;
      AppServerUrl = "http://mobile.fk.example";
      CdnUrl = "http://cdn.fk.example/images/";
    }

    GJGameEngine.GetMe().SlowTick += OnSlowUpdate;
    NetworkStatusChange += TryToSendExceptions;
    timerAppServer = PING_PERIOD;

    LoginCompletedInvocation["afterLogin"] = () =>
                                                  {
                                                    if (MainGame.player.ref_code == string.Empty)
                                                    {
                                                      if (need_accept)
                                                      {
                                                        SetRefAccept();
                                                      }
                                                      else if (sending_code != string.Empty)
                                                      {
                                                        UseRefcode(sending_code);
                                                      }
                                                    }
                                                    GetSettingsFromServer();
                                                    SendStateReport();
                                                    GetPaymentList();
                                                    if (Leaderboards.LEADERBOARD_SYSTEM_ENABLED)
                                                    {
                                                      GetLeaderbordInfo();
                                                    }
                                                    LoginCompletedInvocation.Remove("afterLogin");
                                                  };
  }

  static int ping_counter = 0;
  static int SEND_STATS_PING_COUNTER = 10;
  public static bool exclusives_loaded = false;

  private void OnSlowUpdate(float dt)
  {
    int ms = (int)(dt * 1000);
    timerAppServer += ms;
    timerStatServer += ms;

    if (timerAppServer >= nextPingAppServerTime)
    {
      pingAppServer();
      timerAppServer = 0;
    }

    if (timerStatServer >= 0 && timerAppServer != 0)
    {
      pingStatServer();
      timerStatServer = -PING_STAT_PERIOD;
    }


    if (SocialWindow.me != null && SocialWindow.me.waiting_code)
    {
      SocialWindow.me.waiting_code = false;
      SocialWindow.me.DrawSocialWindow();
    }

    MainGame.player.incomes.AcceptFailedIncomes();

    if (!deep_link_was_checked)
    {
      deep_link_was_checked = true;
      DeepLinking.Process();
    }
  }

  internal void OnNetworkFail(AppServer.AbstractClientTask task)
  {

    _appServerLastPing = 0;
    nextPingAppServerTime = PING_PERIOD;
    string androPostfix = "_android";

    Debug.LogWarning("AppServer went offline!");

    if (!StatsServerOn && !AppServerOn)
    {
      ChangeNetworkStatus(NetworkStatus.Down);
    }
  }

  #endregion

  #region LOGIN METHODS

  internal void ConfirmPayment(string paymentId, Action complete)
  {
    string key = "paymentConfirm" + paymentId;
    Action confirmPaymentAct = () =>
                               {
                                   LoginCompletedInvocation.Remove(key);
                                   AppServer.PaymentConfirmTask task = new AppServer.PaymentConfirmTask(paymentId);
                                   task.taskComplete += (ITask t) =>
                                     {
                                         if (complete != null)
                                         {
                                             complete();
                                         }
                                     };
                                   task.start();
                               };

    MakeCall(key, confirmPaymentAct);
  }

  public void ShrinkOldExceptions()
  {
    if (errorMessages.ShrinkOldErrors(ApplicationVersion))
    {
      string savePath = MainGame.GetPath(ErrorMessages.NAME);
      ThreadUtility.QueueAction(() =>
                                {
                                  errorMessages.writeLogsSave(savePath);
                                });
    }
  }

  int nextPingAppServerTime = PING_PERIOD;

  public void pingAppServer()
  {
    if (!_pingAppInProgress)
    {
      ValneLinLogger.LogWarning(this, "Start ping app server");
      Task task;
      if (!LoggedIn)
      {
        task = new AppServer.BlindPingTask(AppServerUrl, APP_SERVER_THREAD);
      }
      else
      {
        task = new AppServer.PingTask();
      }
      task.taskComplete += appServerPingComplete;
      task.taskFault += appServerPingFail;

      _pingAppInProgress = true;
      task.start();
    }
  }

  private void pingStatServer()
  {
    return;
  }

  private void statsServerPingFail(ITask task)
  {
    _pingStatInProgress = false;
    _statsServerLastPing = 0;
    Debug.LogWarning("Stats server went offline!");

    if (!StatsServerOn && !AppServerOn)
    {
      ChangeNetworkStatus(NetworkStatus.Down);
    }
  }

  private void ChangeNetworkStatus(NetworkStatus status)
  {
    CurrentNetworkStatus = status;
    if (NetworkStatusChange != null)
    {
      NetworkStatusChange(status);
    }
    if (status == NetworkStatus.Down)
    {
      string androPostfix = string.Empty;
      androPostfix = "_android";
    }
  }

  #endregion

  #region REF FACTORY METHODS

  public static Totals ParseTotals(Dictionary<string, object> payload)
  {

    Totals total = new Totals();
    total.sessions = payload.GetInt("sessionsCount");
    total.paymentsMade = payload.GetInt("paymentsMade");
    total.paidTotal = payload.GetInt("paidTotal");
    return total;
  }

  public static Dictionary<string, int> ParseUsedCodesFromResponse(Dictionary<string, object> payload)
  {

    var result = new Dictionary<string, int>();
    if (payload != null)
    {
      var incomes = payload.GetDict("referralIncomes");
      if (incomes != null)
      {
        var cur_keys = incomes.Keys;
        foreach (var incrm in cur_keys)
        {
          result.Add(incrm, (int)(incomes.GetArray(incrm).Count));
        }
      }
    }
    return result;
  }

  internal void VerifyPayment(int playerLevel,
                              string paymentKey,
                              string specialOfferId,
                              Action<string, bool> onSuccess,
                              Action<string /* message */, bool /* paymentHasErrors */> onError)
  {
    string key = "paymentVerify" + paymentKey;
    Action verifyPaymentAct = () =>
                              {
                                LoginCompletedInvocation.Remove(key);

                                AppServer.AbstractPaymentVerifyTask task = null;
                                #if UNITY_ANDROID
                                task = new AppServer.AndroidPaymentVerifyTask(playerLevel, paymentKey, specialOfferId);
                                #else
                    task = new AppServer.PaymentVerifyTask(playerLevel, paymentKey, specialOfferId);
                                #endif
                                task.taskComplete += (ITask t) =>
                                                     {
                                                         if (onSuccess != null)
                                                         {
                                                           AppServer.AbstractPaymentVerifyTask verifiedTask = (AppServer.AbstractPaymentVerifyTask)t;
                                                           onSuccess(verifiedTask.PaymentId, verifiedTask.AlreadyConfirmed);
                                                         }
                                                     };
                                task.taskFault += (ITask t) =>
                                                  {
                                                      if (onError != null)
                                                      {
                                                          onError(((AppServer.AbstractPaymentVerifyTask)t).Message,
                                                                  ((AppServer.AbstractPaymentVerifyTask)t).PaymentHasErrors);
                                                      }
                                                  };
                                task.start();
                              };
    MakeCall(key, verifyPaymentAct);
  }

  private static bool inited = false;

  public void OnInit()
  {
    if (inited)
      return;
    inited = true;
    pingAppServer();
    pingStatServer();
  }

  public void ShowGift()
  {
    if (MainGame.game_fully_started)
    {
      if (PlayerIncome.frieends_with_gift.friends.Count > 0)
      {
        WindowStacker.OpenWindow(() =>
                                 {
                                   FriendSelectDialog.ShowFriendSelectDialog(-1, PlayerIncome.frieends_with_gift);
                                 });
      }
    }
    else
    {
      GJGameEngine.GetMe().CallLater.Push(ShowGift);
    }
  }

  public void SendStateReport()
  {
    string key = "stateReport";
    Action proc = () =>
                  {
                    var player_info = MainGame.player;
                    var stateReportTask = new AppServer.StateReportTask(
                        player_info.level,
                        player_info.coins,
                        player_info.cri
                    );
                    stateReportTask.start();
                  };

    MakeCall(key, proc);
  }

  public void SendLevelStatus()
  {
    var player_info = MainGame.player;
    AppServer.StatisticsHelper.RegisterLevelStatus(player_info.level, player_info.coins, player_info.cri, player_info.sessionsCount, player_info.paymentsMade, player_info.moneySpend);
  }

  public void DeleteOlderStorages(string storageId)
  {
    var deleteOlderStoragesTask = new AppServer.DeleteOlderStoragesTask(storageId);
    deleteOlderStoragesTask.start();
  }

  public void LinkCommit(AppServer.LinkCommitResolveMethod method, string new_id, AppServer.LinkType lType, string token)
  {
    string key = "commitLinkFor" + lType.ToString();
    Action proc = () =>
                  {
                      LoginCompletedInvocation.Remove(key);

                      var linkTask = new AppServer.LinkCommitTask(
                          lType,
                          new_id,
                          (lType == AppServer.LinkType.facebook)
                              ? new Dictionary<string, object>() {
                                    {"accessToken", Facebook.Unity.AccessToken.CurrentAccessToken.TokenString}
                                }
                              : null,
                          method
                      );
                      linkTask.taskComplete += (task) => {
                          was_linked = true;
                          PlayerPrefs.SetString("was_linked", "true");
                          if (method == AppServer.LinkCommitResolveMethod.ResetOriginal)
                          {
                              CloudStorage.End();
                          }
                          else
                          {
                              CloudStorage.SaveAndRestart(CloudStorage.storage_data);
                          }
                      };
                      linkTask.start();
                  };

    MakeCall(key, proc);
  }

  public void LinkCheck(AppServer.LinkType lType)
  {

    var social_id = default(string);
    switch (lType)
    {

      case AppServer.LinkType.http_auth:
        break;

      case AppServer.LinkType.google:
        social_id = GJCommon.GetDeviceUniqueID();
        break;

      case AppServer.LinkType.facebook:
          social_id = GJSocial.fb_id;
          break;

      case AppServer.LinkType.apple:

          Debug.Log("LinkCheck by TYPE_GC");

          social_id = string.Empty;
          break;
    }


    if (string.IsNullOrEmpty(social_id) || social_id == "no")
    {
      CloudStorage.End();
      return;
    }

    string key = "checkLinkFor" + lType.ToString();

    Action linkCheckTaskAct = () =>
                              {
                                LoginCompletedInvocation.Remove(key);
                                var task = new AppServer.LinkCheckTask(lType, social_id);
                                task.taskComplete += (listener) =>
                                                     {
                                                       CloudStorage.OnLinkChecked(lType, ((AppServer.LinkCheckTask) listener).OwnerId);
                                                     };
                                task.start();
                              };

    MakeCall(key, linkCheckTaskAct);
  }

  public void GetProfile()
  {
    string key = "getProfile";
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    var task = new AppServer.ProfileGetTask();
                    task.taskComplete += (listener) =>
                                         {
                                           var listener_task = (AppServer.ProfileGetTask) listener;
                                           OnProfileGet(
                                               listener_task.inviteRefcode,
                                               listener_task.forceLoadStorageId,
                                               listener_task.referralIncomes,
                                               listener_task.sessionsCount,
                                               listener_task.paymentsMade,
                                               listener_task.moneySpend,
                                               listener_task.dailyExclusives
                                           );
                                         };

                    task.start();
                  };

    MakeCall(key, proc);
  }

  private void OnProfileGet(string inviteRefcode, 
                            string forceLoadStorageId,
                            Dictionary<string, List<string>> referralIncomes,
                            int sessionsCount,
                            int paymentsMade,
                            int moneySpend,
                            Dictionary<string, int> dailyExclusives)
  {
    Player player = MainGame.player;
    player.ref_code = inviteRefcode;
    CloudStorage.forceStorageId = forceLoadStorageId;
    OnProfileGet(referralIncomes);
    player.sessionsCount = sessionsCount;
    player.paymentsMade = paymentsMade;
    player.moneySpend = moneySpend;
    player.dailyExclusives = dailyExclusives;
    if (exclusives_loaded)
    {
      MainGame.player.GetDailyOffers();
    }

    StorageGet(false, forceLoadStorageId);
  }

  public void GetSettingsFromServer()
  {
    string key = "getSettings";
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    Debug.Log("asking for GetSettings");
                    var task = new AppServer.SettingsGetTask();
                    task.taskComplete += (ITask listener) =>
                                         {
                                           var listener_task = (AppServer.SettingsGetTask) listener;
                                           OnReadReftypes(listener_task.Reftypes);
                                           OnReadPresets(listener_task.Presets);
                                           OnReadIncomes(listener_task.Incomes);
                                           OnReadExclusives(listener_task.Exclusives);
                                           OnProfileGet(
                                               listener_task.inviteRefcode,
                                               listener_task.forceLoadStorageId,
                                               listener_task.referralIncomes,
                                               listener_task.sessionsCount,
                                               listener_task.paymentsMade,
                                               listener_task.moneySpend,
                                               listener_task.dailyExclusives
                                           );
                                         };

                    task.start();
                  };

    MakeCall(key, proc);
  }

  #region BALANCE METHODS

  private void GetReftypesBalance()
  {
    string key = "getReftypes";
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    Debug.Log("asking for GetReftypesBalance");
                    var task = new AppServer.ReftypeListTask();
                    task.taskComplete += (listener) => { OnReadReftypes(((AppServer.ReftypeListTask) listener).List); };
                    task.start();
                  };

    MakeCall(key, proc);
  }

  private void OnReadReftypes(RefData[] list)
  {
    MainGame.game_data.ReadRefTypes(list);

    if (PlayerPrefs.HasKey("deep_link") && PlayerPrefs.GetString("deep_link") != string.Empty)
    {
      string new_ref = PlayerPrefs.GetString("deep_link");
      PlayerPrefs.SetString("deep_link", string.Empty); // used once
      MainGame.deep_link_pause = true;
      UseRefcode(new_ref, true);
    }
    else if (DeepLinking.IsDeepLinkAfterTut())
    {
      MainGame.deep_link_pause = false;
    }
  }

  #endregion

  #region SPECIAL OFFERS METHODS

  public void BuyOffer(SpecialOfferItem offer, Action<SpecialOfferItem> onBuy)
  {
    string key = "buyOffer" + offer.id;
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);

                    Debug.Log("Buy Offer");
                    var task = new AppServer.OfferBuyTask(int.Parse(offer.id));
                    task.taskComplete += (ITask t) =>
                                         {
                                           onBuy(offer);
                                         };
                    task.taskFault += (ITask t) =>
                                      {
                                        onBuy(offer);
                                      };

                    task.start();
                  };
    MakeCall(key, proc);
  }

  public void UseOffer(SpecialOfferItem offer, Action<SpecialOfferItem> onComplete)
  {
    string key = "useOffer" + offer.id;
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);

                    Debug.Log("Use Offer");
                    var task = new AppServer.OfferUseTask(int.Parse(offer.id));
                    task.taskComplete += (ITask t) =>
                                         {
                                           onComplete(offer);
                                         };
                    task.start();
                  };
    MakeCall(key, proc);
  }

  public void GetSpecialOffersInfo()
  {
    string key = "exclusiveList";
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    Debug.Log("asking for GetSpecialOffersInfo");

                    var task = new AppServer.ExclusiveListTask();
                    task.taskComplete += (ITask t) =>
                                         {
                                           OnReadExclusives(((AppServer.ExclusiveListTask) t).List);
                                         };
                    task.start();
                  };

    MakeCall(key, proc);
  }

  private void OnReadExclusives(SpecialOffer[] list)
  {
    MainGame.game_data.ReadSpecialOffers(list);
    exclusives_loaded = true;
    MainGame.player.GetDailyOffers();
  }

  #endregion

  #region LEADERBOARD METHODS

  private void GetLeaderbordInfo()
  {
    string key = "leaderboardList";
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    Debug.Log("asking for GetLeaderbordInfo");

                    var task = new AppServer.LeaderboardListTask();
                    task.taskComplete += (ITask t) =>
                                         {
                                           Debug.Log(MainGame.player.leaderbords);
                                           MainGame.player.leaderbords.ReadLeaderbordsInfo(((AppServer.LeaderboardListTask) t).List);
                                         };
                    task.start();
                  };

    MakeCall(key, proc);
  }

  public void GetLeaderTop100(int leader_id)
  {
    string key = "leaderTop" + leader_id.ToString();
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    Debug.Log("asking for GetLeaderTop100");

                    var task = new AppServer.LeaderboardGetTask(leader_id, AppServer.LeaderboardTopType.GLOBAL);
                    task.taskComplete += (ITask t) =>
                                         {
                                           MainGame.player.leaderbords.ReadTop100(((AppServer.LeaderboardGetTask) t).Scores);
                                         };
                    task.taskFault += (ITask t) =>
                                      {
                                        MainGame.player.leaderbords.cur_state = 0;
                                      };
                    task.start();
                  };

    MakeCall(key, proc);
  }

  public void GetLeaderNear100(int leader_id)
  {
    string key = "leaderNear" + leader_id.ToString();
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    Debug.Log("asking for GetLeaderNear100");

                    var task = new AppServer.LeaderboardGetTask(leader_id, AppServer.LeaderboardTopType.FRIEND);
                    task.taskComplete += (ITask t) =>
                                         {
                                           MainGame.player.leaderbords.ReadNear100(((AppServer.LeaderboardGetTask) t).Scores);
                                         };
                    task.taskFault += (ITask t) =>
                                      {
                                        MainGame.player.leaderbords.cur_state = 0;
                                      };
                    task.start();
                  };

    MakeCall(key, proc);
  }

  public void LeaderSubmit(string name, int leaderboardId, int add, int current, int idx, Action<LeaderOrder> on_fault_func, LeaderOrder order)
  {
    string key = "leaderSubmit" + leaderboardId;
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);

                    var task = new AppServer.LeaderboardSubmitTask(name, leaderboardId, current, add);
                    task.taskComplete += (ITask t) =>
                                         {
                                           MainGame.player.leaderbords.OnSubmitSucces(current + add, order, idx);
                                         };
                    task.taskFault += (ITask t) =>
                                      {
                                        MainGame.player.leaderbords.cur_state = 0;
                                        on_fault_func(order);
                                      };
                    task.start();
                  };
    MakeCall(key, proc);
  }

  public void GetLeaderScore(int leader_id, bool isExpired = false)
  {
    string key = "leaderScore" + leader_id.ToString();
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    Debug.Log("asking for GetLeaderScore");

                    var task = new AppServer.LeaderboardScoreTask(leader_id);
                    task.taskComplete += (ITask t) =>
                                         {
                                           AppServer.LeaderboardScoreTask s_task = (AppServer.LeaderboardScoreTask) t;
                                           MainGame.player.leaderbords.OnGetScore(s_task.Position, s_task.Score, isExpired);
                                         };
                    task.taskFault += (ITask t) =>
                                      {
                                        MainGame.player.leaderbords.cur_state = 0;
                                      };

                    task.start();
                  };
    MakeCall(key, proc);
  }

  #endregion

  #region PRESET METHODS

  private void GetGamePresetInfo()
  {
    string key = "getPresets";
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    Debug.Log("asking for GetGamePresetInfo");

                    var task = new AppServer.PresetListTask();
                    task.taskComplete += (ITask t) =>
                                         {
                                           OnReadPresets(((AppServer.PresetListTask) t).List);
                                         };
                    task.start();
                  };

    MakeCall(key, proc);
  }

  private void OnReadPresets(GamePreset[] list)
  {
    MainGame.game_data.ReadGamePresets(list);
    if (GamePreset.GetBestBankModifier("for_bank") > 1 && MainGame.player.level > 1 && GameScriptEngine.running.Count == 0)
    {
      BankWindowNew.need_show_bank = true;
    }

    AssetsVer.CheckForUpdate();
  }

  #endregion

  #region PAYMENT METHODS

  private void GetPaymentList()
  {
    string key = "getPaymentList";
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    Debug.Log("asking for GetPaymentList");

                    var task = new AppServer.PaymentListTask();
                    task.taskComplete += (ITask t) =>
                                         {
                                           MainGame.prices.ParseProceList(((AppServer.PaymentListTask) t).PaymentOptions);
                                         };
                    task.start();
                  };

    MakeCall(key, proc);
  }

  #endregion

  private void MakeCall(string key, Action act)
  {
    if (LoggedIn)
    {
      act();
    }
    else
    {
      LoginCompletedInvocation[key] = act;
    }
  }

  #region INCOME METHODS

  public void RequestIncomeList()
  {
    string key = "getIncomeList";
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    Debug.Log("asking for IncomeList");

                    var task = new AppServer.IncomeListTask();
                    task.taskComplete += (ITask t) =>
                                         {
                                           OnReadIncomes(((AppServer.IncomeListTask) t).List);
                                         };
                    task.start();
                  };

    MakeCall(key, proc);
  }

  private void OnReadIncomes(PlayerIncomeInfo[] list)
  {
    MainGame.player.incomes.ReadPlayerIncome(list);
    ShowGift();
  }

  #endregion

  #region REFCODE METHODS

  private void SetRefAccept()
  {
    string key = "refcodeAccept";
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    need_accept = true;

                    var task = new AppServer.RefCodeAcceptTask();
                    task.taskComplete += (ITask t) =>
                                         {
                                           need_accept = false;
                                         };

                    task.start();
                  };

    MakeCall(key, proc);
  }

  public void UseRefcode(string code, bool fromDeepLink = false)
  {
    if (string.IsNullOrEmpty(code))
    {
      return;
    }

    string key = "useRefcode" + code;
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    if (fromDeepLink)
                    {
                      if (MainGame.player.tutorial_active)
                      {
                        GJTimer.AddTimer(0.3f, () => { UseRefcode(code, fromDeepLink); });
                        return;
                      }
                      else
                      {
                        deep_link_ref = true;
                      }
                    }

                    var task = new AppServer.RefCodeUseTask(code);
                    task.taskComplete += (ITask t) =>
                                         {
                                           OnRefUseOK((t as AppServer.RefCodeUseTask).Reftype);

                                           deep_link_ref = false;
                                         };

                    task.start();
                  };

    MakeCall(key, proc);
  }

  public void IcomeAccept(string[] ids)
  {
    string key = "acceptIncome" + ids[0];
    Action proc = () =>
      {
        LoginCompletedInvocation.Remove(key);

        Tasks.TaskSygnal onIncomeAccepted = delegate(ITask t)
        {
          MainGame.player.incomes.NextIncome(((AppServer.IncomeAcceptTask)t).Faults);
        };

        AppServer.IncomeAcceptTask task = new AppServer.IncomeAcceptTask(ids);
        task.taskComplete += onIncomeAccepted;
        task.taskFault += onIncomeAccepted;
        task.start();
      };

    MakeCall(key, proc);
  }

  public void FailedIcomeAccept(string[] ids, int current = 0)
  {
    string key = "failedIncome" + ids[current];
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    Tasks.TaskSygnal onIncomeAccepted = delegate(ITask t) {
                        if (current == 0)
                        {
                            new SimpleWindow(
                                GJL.L("INCOME_ERROR_HDR"),
                                GJL.L("INCOME_ERROR_TXT"),
                                "OK",
                                null,
                                false,
                                true
                            );
                        }
                        PlayerIncomeInfo.failedToFind.Remove(ids[current]);
                        for (int i = 0; i < MainGame.player.incomes.income_list.Count; i++)
                        {
                            if (MainGame.player.incomes.income_list[i].Id == ids[current])
                            {
                                MainGame.player.incomes.income_list.RemoveAt(i);
                            }
                        }

                        if (current == (ids.Length - 1))
                        {
                            MainGame.player.incomes.GiveIncome();
                        }
                        else
                        {
                            FailedIcomeAccept(ids, current + 1);
                        }
                    };

                    AppServer.IncomeAcceptTask task = new AppServer.IncomeAcceptTask(ids);
                    task.taskComplete += onIncomeAccepted;
                    task.taskFault += onIncomeAccepted;
                    task.start();
                  };
    MakeCall(key, proc);
  }

  private void OnRefUseOK(string code_type)
  {
    if (SocialWindow.me != null)
    {
      SocialWindow.me.Close();
    }

    var type = MainGame.game_data.GetRefType(code_type);
    if (type == null)
    {
      Debug.LogError("GetRefType('" + code_type + "') is null");
      return;
    }
    ShowRefReward(code_type, type.use_rew);
    sending_code = string.Empty;
  }

  private static void GiveReward()
  {
    if (reward.is_free)
    {
      Debug.LogWarning("RefFactory reward is empty!");
    }
    else
    {
      reward.ProcessDrop();
    }
    reward = null;
  }

  private static GameRes reward;

  private void OnProfileGet(Dictionary<string, List<string>> used_codes)
  {
    if (used_codes.Keys.Count == 0)
    {
      return;
    }

    GameRes addition_reward = new GameRes();
    var tmp = used_codes.Keys;
    foreach (var ucode in tmp)
    {
      GameRes single_code_reward = MainGame.game_data.GetRefType(ucode).owner_rew;
      for (int i = used_codes[ucode].Count, j = 0; j < i; ++j)
      {
        addition_reward.Add(single_code_reward);
        MainGame.player.quests.CheckQuestObjective(QuestObjective.ACT_INVREF_USE, -1);
      }
    }
    reward = addition_reward;

    new SimpleWindow(
            GJL.L("REF_REV_HDR"),
            GJL.L("REF_REV_TXT"),
            GJL.L("OK"),
            null, false, true,
            GiveReward
           );

    SetRefAccept();
  }

  public void ShowRefReward(string ref_type, GameRes ref_rew)
  {
    reward = ref_rew;

    RefData rt = MainGame.game_data.GetRefType(ref_type);
    string tit = rt.txt_title == string.Empty ? GJL.L("REFCODE_HDR") : rt.txt_title;
    string txt = rt.txt_description == string.Empty ? GJL.L("DEEP_LINK_REW") : rt.txt_description;
    var window = new SimpleWindow(
            tit,
            txt,
            GJL.L("OK"),
            null, true, true,
            GiveReward
           );
    window.SetGameRes(reward, txt);
  }

  #endregion

  #region STORAGE METHODS

  public static string last_storage_get_id;

  public void StoragePut(CloudStorageData data, Action doAfter)
  {
    if (LoggedIn)
    {
      Debug.Log("StoragePut: ");

      var task = new AppServer.PutStorageTask(data.data, data.xp, data.cri, false);
      task.taskComplete += (ITask t) =>
                           {
                             CloudStorage.SaveStorageID(((AppServer.PutStorageTask)t).StorageId);
                             if (doAfter != null)
                             {
                                 doAfter();
                             }
                           };
      task.start();
    }
  }

  private static bool isStorageGetWaiting = false;
  public static bool is_waiting_full_storage_data = false;

  void ConstructStorageGetRequest(string id, bool request_full_data, string storageId, bool getOne = true)
  {
    string key = "getStorage" + request_full_data.ToString();
    Action storageGetAction = () =>
                              {
                                LoginCompletedInvocation.Remove(key);
                                last_storage_get_id = id;
                                is_waiting_full_storage_data = request_full_data;

                                List<string> required_fields = new List<string>() { "xp", "cri", "sid" };
                                if (request_full_data)
                                {
                                  required_fields.Add("sdata");
                                }

                                AppServer.BaseStorageTask task;
                                if (string.IsNullOrEmpty(storageId))
                                {
                                  task = new AppServer.FetchLatestSaveTask(required_fields, id);
                                }
                                else
                                {
                                  task = new AppServer.GetStorageByIdTask(required_fields, storageId);
                                }
                                task.taskComplete += (ITask t) =>
                                                     {
                                                       Debug.LogWarning("ConstructStorageGetRequest " + isStorageGetWaiting);
                                                       if (!isStorageGetWaiting)
                                                       {
                                                         OnStorageGetWait(getOne, task.RawResponse);
                                                       }
                                                     };
                                task.taskFault += (ITask t) =>
                                                  {
                                                    if (CloudStorage.stack.Count == 0)
                                                    {
                                                      CloudStorage.DoPart2();
                                                    }
                                                    CloudStorage.End();
                                                  };
                                task.start();
                              };

    MakeCall(key, storageGetAction);
  }

  public void StorageGet(bool request_full_data, string storageId = null)
  {

    Debug.Log("StorageGet");
    ConstructStorageGetRequest(MainGame.player.unique_id, request_full_data, storageId);
  }

  public void StorageGet2(string remote_id, bool request_full_data)
  {
    Debug.Log("StorageGet2");
    ConstructStorageGetRequest(remote_id, request_full_data, null, false);
  }

  public void StorageGet2(string remote_id)
  {
    StorageGet2(remote_id, false);
  }

  public void OnStorageGetWait(bool waitStorageGet, Dictionary<string, object> response)
  {
    isStorageGetWaiting = false;
    if (waitStorageGet)
    {
      CloudStorage.OnMyStorageGet(response);
    }
    else
    {
      CloudStorage.OnMyStorageGet2(response);
    }
  }

  #endregion

  #region SOCIAL METHODS

  public void AcceptSocialRequestFB(string request_id)
  {
    string key = "requestAccept" + request_id.ToString();
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    var task = new AppServer.RequestAcceptTask(
                        AppServer.LinkType.facebook,
                        request_id,
                        GJSocial.fb_id
                    );
                    task.start();
                  };

    MakeCall(key, proc);
  }

  public void DeletSocialRequestFB(string request_id, string acceptor_id)
  {
    string key = "requestDelete" + request_id.ToString();
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    var task = new AppServer.RequestRemoveTask(request_id, acceptor_id);
                    task.start();
                  };

    MakeCall(key, proc);
  }

  public void GetAcceptedFbRequests()
  {
    string key = "requestCheck";
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    Debug.Log("GetAcceptedFbRequests");
                    var task = new AppServer.RequestCheckTask(GJSocial.fb_id);
                    task.taskComplete += (ITask t) =>
                                         {
                                           if (GJSocial.FRIENDS_BUILD_ON)
                                           {
                                             FBRequest.ParseRequestFromServer(((AppServer.RequestCheckTask) t).List, FBRequest.outgoing_request.list);
                                             GJTimer.AddTimer(FBRequest.FB_CHECK_PERIOD, GetAcceptedFbRequests);
                                           }
                                         };
                    task.start();
                  };

    MakeCall(key, proc);
  }

  public void SendSocialPut()
  {
    string key = "socialPutContext";
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);
                    Debug.Log("SendSocialPut");
                    var task = new AppServer.SocialPutContextTask(AppServer.LinkType.facebook, GJSocial.GetSocialDataString(), null);
                    task.start();
                  };

    MakeCall(key, proc);
  }

  public void GetSocialFriends(List<string> friendIds, Action<ArrayList> onComplete)
  {
    string key = "getSocialFriends";
    Action proc = () =>
                  {
                    LoginCompletedInvocation.Remove(key);

                    Debug.Log("[GetSocialFriends] was_linked = " + was_linked);

                    Debug.Log("GJSocial.fb_playing_friends.friends.Count: " + GJSocial.fb_playing_friends.friends.Count);
                    if (GJSocial.fb_playing_friends.friends.Count > 0)
                    {
                      Debug.Log("GetSocialFriends");
                      var task = new AppServer.SocialFriendsTask(AppServer.LinkType.facebook, friendIds);
                      if (onComplete != null)
                      {
                        task.taskComplete += (ITask t) =>
                                             {
                                               GiftSystem.ready_for_gift = true;

                                               onComplete(((AppServer.SocialFriendsTask) t).friends);
                                             };
                      }

                      task.start();
                    }
                  };

    MakeCall(key, proc);
  }

  #endregion

  #endregion

  #region Networking fields

  public static string token = string.Empty;
  private static int token_got_time = 0;

  public static string sending_code = string.Empty;
  public static bool need_accept = false;
  public static bool was_linked = false;
  public static bool deep_link_ref = false;
  public static bool deep_link_was_checked = false;
  public static string ping_fail_identificator = string.Empty;
  public static Action<Dictionary<string, object>> editor_on_profile_get = null;

  private long timerAppServer;
  private long timerStatServer;

  private long _statsServerLastPing = 0;
  private long _appServerLastPing = 0;

  private bool _loggedIn = false;
  private bool _loginInProcess = false;
  private bool _pingAppInProgress = false;
  private bool _pingStatInProgress = false;

  private readonly StatMessages statMessages = new StatMessages();
  private readonly ErrorMessages errorMessages = new ErrorMessages();

  private volatile bool exceptionSendInProgress;

  #endregion
}
