/*
 * Declares no members, so it holds no state and offers no operations.
 */
using POS.Data;
using POS.Data.DB;

namespace POS.Business
{
    public class MeterManager
    {
    }
}
