/*
 * Flattens a SharedReports.SharedReport into a resource with the same five fields, built through
 * the static Create factory.
 */
namespace Oblatix.CyveTor.Server.UserDataMoving.Target
{
    public class SharedReportResource
    {
        public int Id { get; set; }

        public string Hash { get; set; }

        public string Name { get; set; }

        public string[] TagCombinations { get; set; }

        public int BillableFilterType { get; set; }

        /// <summary>
        /// A null sharedReport throws NullReferenceException at its first property access. The
        /// array reference is assigned as the report exposes it.
        /// </summary>
        public static SharedReportResource Create(SharedReports.SharedReport sharedReport)
        {
            return new SharedReportResource
            {
                Id = sharedReport.Id,
                Hash = sharedReport.Hash,
                Name = sharedReport.Name,
                TagCombinations = sharedReport.TagCombinations,
                BillableFilterType = sharedReport.BillableFilterType
            };
        }
    }
}
