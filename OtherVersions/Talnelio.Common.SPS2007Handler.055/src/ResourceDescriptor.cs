/*
 * Holds one list's site, web and list IDs with its title, location, owning Handler and enabled
 * flag, all set by the constructor into public, writable fields.
 */
using System;
using Talnelio.Common.SPS2007Handler;

internal class ResourceDescriptor
{
    public ResourceDescriptor(Guid siteId, Guid webId, Guid listId, string title, Uri location,
        Handler owner, bool isEnabled)
    {
        SiteId = siteId;
        WebId = webId;
        ListId = listId;
        Title = title;
        Location = location;
        Owner = owner;
        IsEnabled = isEnabled;
    }
    public Guid SiteId;
    public Guid WebId;
    public bool IsEnabled;
    public Handler Owner;
    public Uri Location;
    public string Title;
    public Guid ListId;
}
