// Stand-in for the GameSparks client SDK and its server. The client classes are the ones the
// scripts call; the server is GSServer, which answers from one JSON data file (GSServer.DataFile):
// "player" for authentication, "properties" by short code, "leaderboards" by short code,
// "events" (script data by event key) and an optional "matchFound" sent after CREATE_MATCH.
// Every request is logged with its attributes, and every answer arrives on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using GameSparks.Api.Responses;
using UnityEngine;

namespace GameSparks.Core
{
  public class GSData
  {
    readonly Dictionary<string, object> m_Data;
    public GSData() : this(new Dictionary<string, object>()) { }
    public GSData(Dictionary<string, object> _Data) { m_Data = _Data; }

    public IDictionary<string, object> BaseData { get { return m_Data; } }
    public bool ContainsKey(string _Key) { return m_Data.ContainsKey(_Key); }
    object Get(string _Key) { object Value; m_Data.TryGetValue(_Key, out Value); return Value; }

    public string GetString(string _Key) { object Value = Get(_Key); return Value == null ? null : Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture); }
    public long? GetLong(string _Key) { object Value = Get(_Key); return Value is double || Value is long ? Convert.ToInt64(Value) : (long?)null; }
    public int? GetInt(string _Key) { long? Value = GetLong(_Key); return Value.HasValue ? (int)Value.Value : (int?)null; }
    public bool? GetBoolean(string _Key) { object Value = Get(_Key); return Value is bool Flag ? Flag : (bool?)null; }
    public GSData GetGSData(string _Key) { return Get(_Key) as GSData; }
    public List<GSData> GetGSDataList(string _Key)
    {
      return Get(_Key) is List<object> Items ? Items.OfType<GSData>().ToList() : null;
    }
    public List<float> GetFloatList(string _Key)
    {
      return Get(_Key) is List<object> Items ? Items.Select(x => Convert.ToSingle(x)).ToList() : null;
    }

    public static GSData Parse(JsonElement _Element) { return (GSData)Read(_Element); }

    static object Read(JsonElement _Element)
    {
      switch (_Element.ValueKind)
      {
        case JsonValueKind.Object: return new GSData(_Element.EnumerateObject().ToDictionary(x => x.Name, x => Read(x.Value)));
        case JsonValueKind.Array: return _Element.EnumerateArray().Select(Read).ToList();
        case JsonValueKind.String: return _Element.GetString();
        case JsonValueKind.Number: return _Element.TryGetInt64(out long Whole) ? (object)Whole : _Element.GetDouble();
        case JsonValueKind.True: return true;
        case JsonValueKind.False: return false;
        default: return null;
      }
    }
  }

  public static class GS
  {
    /// <summary>
    /// True whenever a data file is set, whereas the real client reports whether it is connected to
    /// the service.
    /// </summary>
    public static bool Available { get { return GSServer.DataFile != null; } }
  }

  /// <summary>The server stand-in: reads the data file at each request.</summary>
  public static class GSServer
  {
    public static string DataFile;
    public static string PlayerId;

    public static GSData Data
    {
      get
      {
        using (JsonDocument Document = JsonDocument.Parse(File.ReadAllText(DataFile)))
          return GSData.Parse(Document.RootElement);
      }
    }

    internal static void Answer<T>(string _Request, T _Response, Action<T> _Callback)
    {
      Debug.Log("GS request: " + _Request);
      Engine.Later(() => { if (_Callback != null) _Callback(_Response); });
    }

    internal static GSData Error(string _What)
    {
      return new GSData(new Dictionary<string, object> { { "error", _What } });
    }
  }
}

namespace GameSparks.Api.Responses
{
  using GameSparks.Core;

  public class GSTypedResponse
  {
    public GSData Errors;
    public bool HasErrors { get { return Errors != null; } }
  }

  public class LogEventResponse : GSTypedResponse
  {
    public GSData ScriptData = new GSData();
  }

  public class GetPropertyResponse : GSTypedResponse
  {
    public GSData Property;
  }

  public class AuthenticationResponse : GSTypedResponse
  {
    public string UserId;
    public string DisplayName;
  }

  public class LeaderboardDataResponse : GSTypedResponse
  {
    public class _LeaderboardData
    {
      readonly GSData m_Data;
      public _LeaderboardData(GSData _Data, long _Rank) { m_Data = _Data; Rank = _Rank; }
      public long? Rank { get; private set; }
      public string UserId { get { return m_Data.GetString("userId"); } }
      public string UserName { get { return m_Data.GetString("userName"); } }
      public string Country { get { return m_Data.GetString("country"); } }
      public GSData ExternalIds { get { return m_Data.GetGSData("externalIds") ?? new GSData(); } }
      public long? GetNumberValue(string _Name) { return m_Data.GetLong(_Name); }
    }

    public List<_LeaderboardData> Data = new List<_LeaderboardData>();
  }

  public class AroundMeLeaderboardResponse : LeaderboardDataResponse { }
}

namespace GameSparks.Api.Messages
{
  public class MatchFoundMessage
  {
    public static Action<MatchFoundMessage> Listener;
    public string MatchId;
  }
}

namespace GameSparks.Api.Requests
{
  using GameSparks.Api.Messages;
  using GameSparks.Core;

  public class LogEventRequest
  {
    string m_EventKey;
    readonly List<string> m_Attributes = new List<string>();

    public LogEventRequest SetEventKey(string _Key) { m_EventKey = _Key; return this; }
    public LogEventRequest SetEventAttribute(string _Name, string _Value) { m_Attributes.Add(_Name + "=" + _Value); return this; }
    public LogEventRequest SetEventAttribute(string _Name, long _Value) { m_Attributes.Add(_Name + "=" + _Value); return this; }

    /// <summary>
    /// An event key the data file lacks answers without errors and empty script data; script data
    /// with an "error" answers with that error.
    /// </summary>
    public void Send(Action<LogEventResponse> _Callback)
    {
      GSData Data = GSServer.Data;
      GSData Events = Data.GetGSData("events") ?? new GSData();
      LogEventResponse Response = new LogEventResponse { ScriptData = Events.GetGSData(m_EventKey) ?? new GSData() };
      if (Response.ScriptData.ContainsKey("error")) Response.Errors = GSServer.Error(Response.ScriptData.GetString("error"));
      GSServer.Answer("LogEvent " + m_EventKey + " " + string.Join(" ", m_Attributes), Response, _Callback);
      GSData Found = Data.GetGSData("matchFound");
      if (m_EventKey == "CREATE_MATCH" && Found != null)
        Engine.Later(() => Engine.Later(() => { if (MatchFoundMessage.Listener != null) MatchFoundMessage.Listener(new MatchFoundMessage { MatchId = Found.GetString("MatchId") }); }));
    }
  }

  public class GetPropertyRequest
  {
    string m_ShortCode;
    public GetPropertyRequest SetPropertyShortCode(string _ShortCode) { m_ShortCode = _ShortCode; return this; }

    public void Send(Action<GetPropertyResponse> _Callback)
    {
      GSData Property = (GSServer.Data.GetGSData("properties") ?? new GSData()).GetGSData(m_ShortCode);
      GetPropertyResponse Response = new GetPropertyResponse { Property = Property, Errors = Property == null ? GSServer.Error("no property " + m_ShortCode) : null };
      GSServer.Answer("GetProperty " + m_ShortCode, Response, _Callback);
    }
  }

  public abstract class LeaderboardRequestBase<TRequest, TResponse> where TRequest : LeaderboardRequestBase<TRequest, TResponse> where TResponse : LeaderboardDataResponse, new()
  {
    protected string m_ShortCode;
    protected long m_EntryCount;
    public TRequest SetLeaderboardShortCode(string _ShortCode) { m_ShortCode = _ShortCode; return (TRequest)this; }
    public TRequest SetEntryCount(long _Count) { m_EntryCount = _Count; return (TRequest)this; }

    protected abstract IEnumerable<int> Pick(List<GSData> _Entries);

    /// <summary>A leaderboard that the data file lacks answers with an error.</summary>
    public void Send(Action<TResponse> _Callback)
    {
      // Entries are taken in the file's order, and each rank is its position plus one, so the file
      // must list them best first; the real service ranks them itself.
      List<GSData> Entries = (GSServer.Data.GetGSData("leaderboards") ?? new GSData()).GetGSDataList(m_ShortCode);
      TResponse Response = new TResponse();
      if (Entries == null) Response.Errors = GSServer.Error("no leaderboard " + m_ShortCode);
      else foreach (int Index in Pick(Entries)) Response.Data.Add(new LeaderboardDataResponse._LeaderboardData(Entries[Index], Index + 1));
      GSServer.Answer(GetType().Name + " " + m_ShortCode + " EntryCount=" + m_EntryCount, Response, _Callback);
    }
  }

  public class LeaderboardDataRequest : LeaderboardRequestBase<LeaderboardDataRequest, LeaderboardDataResponse>
  {
    protected override IEnumerable<int> Pick(List<GSData> _Entries) { return Enumerable.Range(0, (int)Math.Min(m_EntryCount, _Entries.Count)); }
  }

  /// <summary>The entries nearest the signed-in player: EntryCount on each side.</summary>
  public class AroundMeLeaderboardRequest : LeaderboardRequestBase<AroundMeLeaderboardRequest, AroundMeLeaderboardResponse>
  {
    protected override IEnumerable<int> Pick(List<GSData> _Entries)
    {
      int Me = _Entries.FindIndex(x => x.GetString("userId") == GSServer.PlayerId);
      if (Me < 0) return Enumerable.Empty<int>();
      int From = (int)Math.Max(0, Me - m_EntryCount);
      return Enumerable.Range(From, (int)Math.Min(_Entries.Count - 1, Me + m_EntryCount) - From + 1);
    }
  }

  public abstract class AuthenticationRequestBase<TRequest> where TRequest : AuthenticationRequestBase<TRequest>
  {
    protected string m_Token = "";

    /// <summary>Signs in as the data file's "player"; an empty token or no player is an error.</summary>
    public void Send(Action<AuthenticationResponse> _Callback)
    {
      GSData Player = GSServer.Data.GetGSData("player");
      AuthenticationResponse Response = new AuthenticationResponse();
      if (Player == null || m_Token == null) Response.Errors = GSServer.Error("authentication failed");
      else
      {
        Response.UserId = GSServer.PlayerId = Player.GetString("userId");
        Response.DisplayName = Player.GetString("displayName");
      }
      GSServer.Answer(GetType().Name, Response, _Callback);
    }
  }

  public class DeviceAuthenticationRequest : AuthenticationRequestBase<DeviceAuthenticationRequest> { }

  public class FacebookConnectRequest : AuthenticationRequestBase<FacebookConnectRequest>
  {
    /// <summary>
    /// Only whether the token is empty matters here; its value is never checked, while the real
    /// service verifies the token with Facebook.
    /// </summary>
    public FacebookConnectRequest SetAccessToken(string _Token) { m_Token = string.IsNullOrEmpty(_Token) ? null : _Token; return this; }
  }
}

namespace GameSparks.Api.Events { class Namespace { } }
namespace GameSparks.Domain { class Namespace { } }
namespace GameSparksPrivate { class Namespace { } }
