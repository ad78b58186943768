using System;

namespace ZenlaVo.Common.DinaMap
{
    /// <summary>
    /// Esta clase actua como un contenedor necesario para poder ordenar las propiedades 
    /// a través de los métodos '(CompareTo')
    /// </summary>
    public class PropertyOrderPair : IComparable
    {
        private readonly int _order;
        public string Name { get; private set; }
 
        public PropertyOrderPair(string name, int order)
        {
            _order = order;
            Name = name;
        }
 
        /// <summary>
        /// Assumes obj is a PropertyOrderPair; any other type throws InvalidCastException. Example:
        /// orders 1 and 2 give -1 for the pair with order 1, so it sorts first.
        /// </summary>
        public int CompareTo(object obj)
        {
            int order = ((PropertyOrderPair)obj)._order;
            if (order == _order)
            {
                string name = ((PropertyOrderPair)obj).Name;
                // Culture-sensitive name comparison breaks ties between equal orders.
                return String.Compare(Name, name);
            }
            if (order > _order)
                return -1;
            return 1;
        }
    }
}
