// Stand-in for the test sequence CareTestSequence.dll that runs the page as one of its tests:
// only the shared result that the page clears.
namespace CareTestSequence
{
    public static class ProdTestData
    {
        /// <summary>Set by the sequence; the page clears it when it is left by Back.</summary>
        public static int nTestResults;
    }
}
