/*
 * A list of integer codes filled at construction: three fixed values, then 32627–32636,
 * 23028–23032 and 25827–25833, twenty-five entries in all.
 */
using System.Collections.Generic;

namespace Bratetia.DataServer.Shape
{
    public class SupportedShapesSRIDS : System.Collections.Generic.List<int>
    {
        public SupportedShapesSRIDS() 
        {
            Add(4326);
            Add(4230);
            Add(4258);

            for (int i = 27; i <= 36; i++) Add(32600 + i);

            for (int i = 28; i <= 32; i++) Add(23000 + i);

            for (int i = 27; i <= 33; i++) Add(25800 + i);
        }
    }
}
