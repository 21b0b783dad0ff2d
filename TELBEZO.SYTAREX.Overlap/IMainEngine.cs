/*
 * COM-visible control surface of the engine. Initialize takes the latest PAL XML,
 * timing-information XML and a driver object, AddMethodList feeds a method list and returns a
 * parse result, and AbortRun and StopRun end the run. TimingInformation, RunStatus and
 * OverlapStatus expose run state, and GetLastError returns an error code and text through out
 * parameters. InitializeForPreview takes no driver and pairs with Preview, which returns the
 * planned overlap through an out parameter.
 */
using System;
using System.Runtime.InteropServices;

namespace TELBEZO.SYTAREX.Overlap
{
    /// <summary>
    /// Interface for acessing the main engine class fo the IVD COM object
    /// </summary>
    [ComVisibleAttribute(true), GuidAttribute("5AD5F189-35EA-4e8d-8591-5E80C0AABD43")]
    public interface IMainEngine
    {
        [DispId(1)]
        void Initialize(string LatestPALxml, 
                        string TimingInformationXml, 
                        Object Driver);

        // Runtime methods
        [DispId(2)]
        palParseMethod AddMethodList(string MethodList);
        [DispId(3)]
        void AbortRun();
        [DispId(4)]
        void StopRun();

        // Runtime properties
        [DispId(5)]
        string TimingInformation 
        {
            get;
        }
        [DispId(6)]
        palRunStatus RunStatus
        {
            get;
        }
        [DispId(7)]
        string OverlapStatus
        {
            get; 
        }

        [DispId(8)]
        void GetLastError(out palLastError Error,
                          out string Description);

        [DispId(9)]
        void InitializeForPreview(string LatestPALxml,
                        string TimingInformationXml);


        [DispId(10)]
        palParseMethod Preview(string MethodList, out string OverlapPreview);

        [DispId(11)]
        void Dispose();
    }
}
