/*
 * Signs the player in: CallFBInit through the social SDK when the player was logged in with it
 * before, GuestAutorization with the device. A success fills UserManager and answers true.
 */
using System;
using UnityEngine;
using Facebook.Unity;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

public class LoginManager : MonoBehaviour
{
    public void CallFBInit(Action<bool> _Callback, bool _WasLoggedBefore)
    {
        FB.Init(() =>
        {
            if (!_WasLoggedBefore || !FB.IsLoggedIn)
            {
                _Callback(false);
                return;
            }
            AccessToken Token = AccessToken.CurrentAccessToken;
            new FacebookConnectRequest().SetAccessToken(Token.TokenString).Send((response) =>
            {
                OnAuthentication(response, Token.UserId, _Callback);
            });
        });
    }

    public void GuestAutorization(Action<bool> _Callback)
    {
        new DeviceAuthenticationRequest().Send((response) =>
        {
            OnAuthentication(response, string.Empty, _Callback);
        });
    }

    private void OnAuthentication(AuthenticationResponse _Response, string _FBId, Action<bool> _Callback)
    {
        if (_Response.HasErrors)
        {
            _Callback(false);
            return;
        }
        UserManager.Instance.SetUserData(_Response.UserId, _Response.DisplayName, _FBId);
        _Callback(true);
    }
}
