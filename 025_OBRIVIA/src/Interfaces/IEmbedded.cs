namespace OBRIVIA.Interfaces.Embedded
{
    public interface IEmbedded
    {
        string getAssemblyLocation();
    }
}
