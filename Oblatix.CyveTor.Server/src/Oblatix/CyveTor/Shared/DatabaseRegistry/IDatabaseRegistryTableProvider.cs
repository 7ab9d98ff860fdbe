namespace Oblatix.CyveTor.Shared.DatabaseRegistry
{
    /// <summary>
    /// The SQL of one database kind for the Registry table. Parameters: @RegistryKey, @Value,
    /// @Timestamp, @UpdatedUtcTime, @CurrentTimestamp and @RegistryKeyStart (a LIKE pattern).
    /// </summary>
    public interface IDatabaseRegistryTableProvider
    {
        string CreateScript();

        string TableExistsSql();

        string CreateSql();

        string UpdateSql();

        string GetByKeySql();

        string DeleteSql();

        string GetByKeyStartSql();
    }
}
