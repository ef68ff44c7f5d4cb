/*
 * Predefined component identities; the private constructor means callers can only use the static
 * instances declared here.
 */
namespace Brarovo.Deployment
{
    public class CommonComponentId : ProductComponentIdentity
    {
        CommonComponentId(string name) : base(name) {}

        public static readonly CommonComponentId FineReaderEngine = new CommonComponentId("FineReaderEngine");
    }
}
