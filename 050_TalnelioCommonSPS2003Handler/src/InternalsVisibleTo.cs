using System.Runtime.CompilerServices;

// Property and PropertyCollection came from the SharePoint Online handler, whose code reads their
// internal members (Value, DefaultValueSPS, GetIdOfListLookingAt).
[assembly: InternalsVisibleTo("Talnelio.Common.SP2013OnlineHandler")]
