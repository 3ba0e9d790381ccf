/*
 * Holds the compiler's JSON reply, filled by JsonUtility by matching field names.
 */
using UnityEngine;
using System;

[Serializable]

public class Response
{
    public string output;
    public string statusCode;
    public string memory;
    public string cpuTime;
}
