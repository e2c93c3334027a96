using System;

namespace TSG
{
    public partial class frmMain
    {
        private static readonly string[] Measurement_Mode_Name = { "Level", "Relative", "Cable Loss" };
        private Measurement_Para MeasurementPara = new Measurement_Para();
        private Value CalCount = new Value(101, "", Value_Para_Title[(int)Value_Parameter.Cal_Point]);
        private Switch MeasureSwitch = new Switch(false, Switch_Para_Title[4]);
        private Switch ReferenceLineSwitch = new Switch(false, Switch_Para_Title[5]);

        private void Measurement_Init()
        {
            throw new NotImplementedException("issue 8: measurement with the analyzer");
        }

        private void Measuremen_Abort()
        {
            throw new NotImplementedException("issue 8: measurement with the analyzer");
        }
    }
}
