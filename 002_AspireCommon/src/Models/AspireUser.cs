/*
 * Holds the data shapes for the user profile calls. AspireUser carries the editable profile
 * fields, AspireUserBasic the name, picture and point total, and GetY1Return a single address. The
 * string properties default to empty, so a field the response leaves out reads as "" rather than
 * null. JsonString pairs two values of any types into a body with First and Second.
 */
namespace Aspire.Common.Models;

/// <summary>The person's editable profile (api/mytraining/user/details); Skills is comma-separated.</summary>
public class AspireUser
{
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string PostalCode { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Property { get; set; } = string.Empty;
    public string Department { get; set; } = string.Empty;
    public string Skills { get; set; } = string.Empty;
}

/// <summary>The person's name, picture and points (api/mytraining/user/GetUserBasicDetail).</summary>
public class AspireUserBasic
{
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string profileImgUrl { get; set; } = string.Empty;
    /// <summary>
    /// A double, so a fractional point total is kept as is.
    /// </summary>
    public double intTotalPoint { get; set; }
}

/// <summary>The single-sign-on start address (api/mobile/GetCaldanexOneURL).</summary>
public class GetY1Return
{
    public string yardioneurl { get; set; } = string.Empty;
}

/// <summary>A request body of two values.</summary>
public class JsonString<T1, T2>
{
    /// <summary>
    /// There is no parameterless constructor, so an instance is always built with both values
    /// supplied.
    /// </summary>
    public JsonString(T1 first, T2 second)
    {
        First = first;
        Second = second;
    }

    public T1 First { get; set; }
    public T2 Second { get; set; }
}
