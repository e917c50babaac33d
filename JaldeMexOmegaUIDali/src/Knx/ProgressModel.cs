/*
 * Holds a progress percentage and a done flag, both set in the constructor and writable
 * afterwards.
 */
namespace JaldeMex.Omega.UI.Dali.Knx
{
    public class ProgressModel
    {
        public int Percentage { get; set; }

        public bool Done { get; set; }

        public ProgressModel(int percentage, bool done)
        {
            Percentage = percentage;
            Done = done;
        }
    }
}
