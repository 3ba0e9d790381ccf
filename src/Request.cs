/*
 * JSON request body for the online compiler; JsonUtility uses these field names as keys.
 */
using System;
using UnityEngine;

[Serializable]

public class Request
{
    public string clientId;
    public string clientSecret;
    public string script;
    public string language;
    public string versionIndex;
}
