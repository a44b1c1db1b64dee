namespace Talnelio.O365ActiveDirectory.ServiceAndDataContract
{
    public enum SpPropertyType
    {
        Text,
        Note,
        Boolean,
        Integer,
        Number,
        DateTime,
        Choice,
        MultiChoice,
        User,
        Url,
        Computed,
        Recurrence,
        Blob
    }
}
