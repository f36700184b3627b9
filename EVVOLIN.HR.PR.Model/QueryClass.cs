/*
 * Supplies fixed query-class code strings through read-only static properties, so callers can read
 * them but not reassign them. WGAssignStep picks WorkGroupAssignResult or WorkGroupAssignProcess
 * as its formula's query class, depending on the item type it is given.
 */
using EVVOLIN.HR.PR.MultiLan;

namespace EVVOLIN.HR.PR.Model
{
    /// <summary>
    /// 集合性质：维度、属性、权限类，公式使用可采用此方法
    /// </summary>
    public static class QueryClass
    {
        private static string _individualDetail = "0107";
        public static string IndividualDetail
        {
            get { return QueryClass._individualDetail; }
        }
        private static string _collectivityDetail = "11W01";
        public static string CollectivityDetail
        {
            get { return QueryClass._collectivityDetail; }
        }

        private static string _workGroupAssignResult = "11W02";
        public static string WorkGroupAssignResult
        {
            get { return QueryClass._workGroupAssignResult; }
        }

        private static string _workGroupAssignProcess = "11W03";
        public static string WorkGroupAssignProcess
        {
            get { return QueryClass._workGroupAssignProcess; }
        }
    }
}
