/*
 * Carries one item's key, parent key, item GUID, title, URL, scope and enabled flag as public
 * fields that the constructor fills in argument order.
 */
using System;

internal class ItemDescriptor
{
    public Guid Key;
    public Guid ParentKey;
    public bool IsEnabled;
    public ByteMode Scope;
    public Uri Url;
    public string Title;
    public Guid ItemGuid;

    public ItemDescriptor(Guid _key, Guid _parentKey, Guid _itemGuid, string _title, Uri _url, ByteMode _scope, bool _isEnabled)
    {
        Key = _key;
        ParentKey = _parentKey;
        ItemGuid = _itemGuid;
        Title = _title;
        Url = _url;
        Scope = _scope;
        IsEnabled = _isEnabled;
    }
}
