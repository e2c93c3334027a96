using System;
using System.Collections.Generic;

namespace TSG
{
    public partial class frmMain
    {
        private List<uint> DDSData = new List<uint>();
        private List<uint> LowBandData = new List<uint>();
        private List<uint> iqLowBandRawData = new List<uint>();

        private List<uint> GetLowBandDDSArray(ulong Frequency)
        {
            throw new NotImplementedException("issue 7: low band and AM, FM, PM");
        }

        private List<uint> GetLowBandModArray(List<uint> Raw_Data, List<uint> DDS_Data)
        {
            throw new NotImplementedException("issue 7: low band and AM, FM, PM");
        }

        private void Get_RawDataFile_to_LowBandData(List<uint> Raw_Data)
        {
            throw new NotImplementedException("issue 7: low band and AM, FM, PM");
        }

        private List<uint> Make_AM(List<uint> Data, double Depth)
        {
            throw new NotImplementedException("issue 7: low band and AM, FM, PM");
        }

        private List<uint> Make_FM(List<uint> Data, double Deviation)
        {
            throw new NotImplementedException("issue 7: low band and AM, FM, PM");
        }

        private List<uint> Make_PM(List<uint> Data, double Deviation)
        {
            throw new NotImplementedException("issue 7: low band and AM, FM, PM");
        }
    }
}
