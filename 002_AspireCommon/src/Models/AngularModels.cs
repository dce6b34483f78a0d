using System;

namespace Aspire.Common.Models;

/// <summary>The signed-in person's profile in the Angular portal (api/userprofile): their roles and databases.</summary>
public class AngularProfile
{
    /// <summary>
    /// Starts empty, not null, so a profile without roles can still be enumerated.
    /// </summary>
    public Role[] Roles { get; set; } = Array.Empty<Role>();
}

/// <summary>One of the person's Angular roles (api/roles), with the admin menu it opens.</summary>
public class AngularRole
{
    public string RoleName { get; set; } = string.Empty;
    public Menu? Menu { get; set; }
    public string MenuName { get; set; } = string.Empty;
}
