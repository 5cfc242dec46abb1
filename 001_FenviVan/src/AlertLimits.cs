namespace FenviVan
{
    // SKELETON (issue 5)
    public class AlertLimits
    {
        public int eventPeriodHours, notBumpInDays, notCalInDays;
        public bool lastBumpFail, lastCalFail, Low, High, TWA, STEL;
        public int H2SLow, H2SHigh, H2STWA, H2SSTEL, COLow, COHigh, COTWA, COSTEL, O2Low, O2High, LELLow, LELHigh;
    }
}
