/*
 * Request for /dish_image/quality, listing dish ids within library_id.
 */
using System.Collections.Generic;

namespace Fenlavio.Entity
{
    public class QualityDto : DtoBase
    {
        public List<int> dish_id_array { get; set; }
    }
}
