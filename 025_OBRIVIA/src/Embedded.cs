/*
 * Reports the file path of the assembly that contains Embedded.
 */
namespace OBRIVIA
{
    public class Embedded : OBRIVIA.Interfaces.Embedded.IEmbedded
    {
        public string getAssemblyLocation()
        {
            return typeof(Embedded).Assembly.Location;
        }
    }
}
