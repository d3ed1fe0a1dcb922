/*
 * Names the phases of a database update, reported through the tracker's Step property.
 */
namespace OBRIVIA.Setup
{
    public enum DatabaseStep
    {
        Neutral,
        BackupConfDB,
        RestoreConfDB,
        DeployConfDB,
        ApplyNewVersion,
        BackupDataDB,
        RestoreDataDB,
        DeployDataDB,
    }


}
