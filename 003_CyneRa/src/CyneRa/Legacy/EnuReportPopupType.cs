/*
 * Report popup kinds numbered 1, 2 and 4 to 7. No member is 0, the default value.
 */
namespace CyneRa.Legacy
{
    public enum EnuReportPopupType
    {
        ReportDesign = 1, 
        ReportComment = 2,
        ReportMaze = 4, 
        ReportUser = 5,
        ReportMission = 6,
        ReportPrintShopProblem = 7
    }
}
