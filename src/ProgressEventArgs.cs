/*
 * Carries a fixed progress snapshot for an event: work done, total work, a status text and a
 * percentage worked out once in the constructor.
 */
namespace SELVEREN.Common
{
   public class ProgressEventArgs : System.EventArgs
   {
      public ProgressEventArgs(long current, long total) : this(current, total, string.Empty)
      {
      }

      public ProgressEventArgs(long current, long total, string status)
      {
         // Clamped to the total: current 7 with total 5 stores 5.
         this.CurrentWork = current > total ? total : current;
         this.TotalWork = total;
         this.Status = status;
         if (total <= 0)
         {
            this.ProgressPercent = 0;
         }
         else
         {
            // Multiplying by 1.0 first makes the division floating-point, so 3 of 4 gives 75
            // rather than 0.
            this.ProgressPercent = 1.0 * current / total * 100;
         }
      }

      public long CurrentWork { get; private set; }
      public long TotalWork { get; private set; }
      public string Status { get; private set; }
      public double ProgressPercent { get; private set; }
   }
}
