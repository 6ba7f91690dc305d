/*
 * Holds three connection-string classes, one per SQL Server database, each exposing its string as
 * a public field; Member and Dealer create imisDB to open their connections, and ISGutil is empty.
 */
namespace EvraNix
{
    public class imisDB
    {
        public string ConnectionString = "Initial Catalog=IMIS;Data Source=sqlhost.example;User ID=app_user;Password=<password>";
    }
    public class webcollectionDB
    {
        public string ConnectionString = "Initial Catalog=webcollection;Data Source=sqlhost.example;User ID=app_user;Password=<password>";
    }
    public class dralefenDB
    {
        public string ConnectionString = "Initial Catalog=dralefen_web;Data Source=sqlhost.example;User ID=app_user;Password=<password>";
    }
    class ISGutil
    {
    }
}
