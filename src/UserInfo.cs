/*
 * Serializable record of a player's name, rank, record, account number, metadata and online win
 * and loss counts.
 */
using System;

[Serializable]
public class UserInfo
{
    public string Name { get; set; }
    public int Rank { get; set; }
    public float Record { get; set; }
    public int AccountNumber { get; set; }
    public string MetaData { get; set; }
    public int NetWinCount { get; set; }
    public int NetLooseCount { get; set; }
    /// <summary>
    /// Derived rather than stored; for example, 3 wins and 2 losses give 5.
    /// </summary>
    public int NetGameCount
    {
        get { return NetWinCount + NetLooseCount; }
    }
}
