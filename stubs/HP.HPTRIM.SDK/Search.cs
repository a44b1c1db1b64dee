// Stand-in for the HPE Content Manager SDK: locations and searches over the dataset folder's records,
// record types and locations. Filters understood: "type:Name" and "type:[Name,\"Other Name\"]" (a record
// matches by its record type's name or behaviour, a location by its type). Only the members the exporter calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace HP.HPTRIM.SDK
{
    public enum LocationType { Person, Organization, Group, Position, ProjectTeam, Committee, Venue, Workgroup, StorageProvider, Unknown }

    public class Location : TrimMainObject
    {
        private readonly string _name;

        internal Location(string name, LocationType type, string email) : base(null)
        {
            _name = name;
            TypeOfLocation = type;
            EmailAddress = email;
            Uri = new TrimURI(Math.Abs((long)name.GetHashCode()));
        }

        public override string Name { get { return _name; } }
        public LocationType TypeOfLocation { get; private set; }
        public string EmailAddress { get; private set; }
    }

    public class LocationList : IEnumerable
    {
        private readonly List<Location> _items = new List<Location>();
        internal void Add(Location location) { _items.Add(location); }
        public int Count { get { return _items.Count; } }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class TrimMainObjectSearch : IEnumerable
    {
        private readonly Database _database;
        private readonly BaseObjectTypes _type;
        private string[] _typeFilter;
        private Func<RecordData, bool> _selection = r => true;

        public TrimMainObjectSearch(Database database, BaseObjectTypes type)
        {
            _database = database;
            _type = type;
        }

        public void SelectAll() { _selection = r => true; }
        public void SelectTopLevels() { _selection = r => r.Container == null; }

        public void SelectThoseWithin(Record container)
        {
            RecordData parent = container.Data;
            _selection = r => r.Container == parent;
        }

        public void SetFilterString(string filter)
        {
            string value = filter.Trim();
            if (!value.StartsWith("type:", StringComparison.OrdinalIgnoreCase))
                throw new TrimException("Unsupported search filter: " + filter);
            value = value.Substring(5).Trim().TrimStart('[').TrimEnd(']');
            _typeFilter = value.Split(',').Select(t => t.Trim().Trim('"')).ToArray();
        }

        private bool Matches(params string[] names)
        {
            return _typeFilter == null || names.Any(n => _typeFilter.Contains(n, StringComparer.OrdinalIgnoreCase));
        }

        private IEnumerable<TrimMainObject> Results()
        {
            Dataset dataset = _database.Dataset;
            switch (_type)
            {
                case BaseObjectTypes.Record:
                    return dataset.Records.Where(r => _selection(r) && Matches(r.Type.Name, r.Type.UsualBehaviour.ToString()))
                        .Select(r => (TrimMainObject)new Record(_database, r)).ToList();
                case BaseObjectTypes.RecordType:
                    return dataset.RecordTypes.Values.Where(t => Matches(t.Name)).Cast<TrimMainObject>().ToList();
                default:
                    return dataset.Locations.Where(l => Matches(l.TypeOfLocation.ToString())).Cast<TrimMainObject>().ToList();
            }
        }

        public long Count { get { return Results().Count(); } }

        public IEnumerator GetEnumerator() { return Results().GetEnumerator(); }
    }
}
