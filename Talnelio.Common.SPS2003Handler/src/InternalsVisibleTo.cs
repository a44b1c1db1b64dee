using System.Runtime.CompilerServices;

// Property and PropertyCollection came from the SharePoint Online handler, whose code reads their
// internal members (Value, DefaultValueSPS, GetIdOfListLookingAt); the Deployer's SharePoint stores
// read Value and build properties through the internal constructor too.
[assembly: InternalsVisibleTo("Talnelio.Common.SP2013OnlineHandler")]
[assembly: InternalsVisibleTo("Talnelio.DE2.SPS2003")]
