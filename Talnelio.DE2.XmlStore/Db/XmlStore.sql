-- The XML store's tables in a project database (.tde, SQLite): what XmlDbHandler and the
-- InfoStoreDbHandler mappings it sets read and write. The project skeleton holds these tables.
CREATE TABLE XmlRoot (
    ID integer PRIMARY KEY AUTOINCREMENT,
    Name nvarchar,
    URL nvarchar,
    FolderID integer,
    ExtraData blob
);
CREATE TABLE XmlFolder (
    ID integer PRIMARY KEY AUTOINCREMENT,
    RootID integer,
    ParentFolderID integer,
    Name nvarchar,
    Path nvarchar,
    ChildrenPropertySet integer,
    ExtraData blob,
    Properties blob
);
CREATE TABLE XmlFolderChildrenPropertySets (
    FolderID integer,
    PropertySetID integer,
    ExtraData blob
);
CREATE TABLE XmlFile (
    ID integer PRIMARY KEY AUTOINCREMENT,
    FolderID integer,
    Name nvarchar,
    Path nvarchar,
    PhysicalPath nvarchar,
    Version nvarchar,
    PropertySetID integer,
    ExtraData blob,
    Properties blob
);
CREATE TABLE XmlPropertySet (
    ID integer PRIMARY KEY AUTOINCREMENT,
    Name nvarchar,
    Description nvarchar,
    ReadOnly bit,
    Composite bit,
    DefaultSet bit,
    IsHidden bit,
    CompositeType nvarchar,
    ExtraData blob
);
CREATE TABLE XmlPropertyType (
    ID integer PRIMARY KEY AUTOINCREMENT,
    PropertySetID integer,
    Name nvarchar,
    DisplayName nvarchar,
    Description nvarchar,
    Type nvarchar,
    ReadOnly bit,
    BuiltIn bit,
    Hidden bit,
    DefaultValue nvarchar,
    CanAddValues bit,
    CanBeEmpty bit,
    ExtraData blob
);
CREATE TABLE XmlPropertyChoice (
    PropertyTypeID integer,
    Choice nvarchar
);
CREATE TABLE XmlPermission (
    ID integer PRIMARY KEY AUTOINCREMENT,
    Name nvarchar,
    DisplayName nvarchar,
    PermissionValue nvarchar,
    Description nvarchar,
    IsReadonly bit,
    IsRole bit,
    ContextType nvarchar
);
CREATE TABLE XmlEntities (
    ID integer PRIMARY KEY AUTOINCREMENT,
    UserName nvarchar,
    LoginName nvarchar,
    Description nvarchar,
    SID nvarchar,
    EmailAddress nvarchar,
    IsGroup bit,
    ExtraData blob
);
CREATE TABLE XmlGroups (
    ID integer PRIMARY KEY AUTOINCREMENT,
    EntityID integer,
    SubEntityID integer
);
CREATE TABLE XmlAcl (
    ID integer PRIMARY KEY AUTOINCREMENT,
    CompositeType nvarchar,
    CompositeId integer,
    InheritFromParent bit,
    AclEntry blob
);
