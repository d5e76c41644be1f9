/*
 * Stands in for the platform's data access singletons (Brareza.NS.DataAccessLayer.DataAccessLayer<T>):
 * one shared instance of each data access class.
 */
namespace Brareza.NS.DataAccessLayer
{
    public class DataAccessLayer<T> where T : new()
    {
        private static readonly T instance = new T();

        public static T Instance
        {
            get { return instance; }
        }
    }
}
