/*
 * Stores a user's identity and access tokens, and derives a short display name.
 */
using System;

namespace Ralsafen.Payment.Data.Entities;

public class User
{
    public int Id { get; set; }
    public int ExternalUserId { get; set; }
    public string Login { get; set; }
    public string Name { get; set; }
    public DateTimeOffset? AccessTokenExpiration { get; set; }
    public string AccessToken { get; set; }
    public DateTimeOffset LastLogin { get; set; }
    public string RefreshToken { get; set; }

    /// <summary>
    /// Falls back to Login when Name is null or empty. A three-word name such as "Aaa Bbb Ccc"
    /// becomes "Aaa B. C.", and any other word count returns Name unchanged.
    /// </summary>
    public string GetShortName()
    {
        if(string.IsNullOrEmpty(Name))
            return Login;
        var split = Name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if(split.Length == 3)
            return $"{split[0]} {split[1][0]}. {split[2][0]}.";
        return Name;
    }
}
