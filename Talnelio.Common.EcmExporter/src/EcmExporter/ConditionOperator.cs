namespace Talnelio.Common.EcmExporter
{
    /// <summary>
    /// How a filter value is compared with an item's property value.
    /// </summary>
    public enum ConditionOperator
    {
        EQ,
        NEQ,
        GT,
        GE,
        LT,
        LE,
        Between,
        Like,
        UnLike,
        Contains,
        CSVInclusion,
        CSVExclusion,
        // The names the Confluence exporter's filters use for the same conditions.
        Equal = EQ,
        In = CSVInclusion,
        // The LiveLink exporter's names for the same conditions.
        Is = EQ, IsNot = NEQ, IsLessThan = LT, IsLessThanOrEqualTo = LE, IsGreaterThan = GT, IsGreaterThanOrEqualTo = GE,
        IsOneOf = CSVInclusion, IsNotOneOf = CSVExclusion, NotIn = CSVExclusion, DoesNotContain = UnLike, NotLike = UnLike,
        EqualsDate = EQ, NotEqualsDate = NEQ, GreaterThanDate = GT, GreaterThanOrEqualsDate = GE, LessThanDate = LT,
        LessThanOrEqualsDate = LE
    }
}
