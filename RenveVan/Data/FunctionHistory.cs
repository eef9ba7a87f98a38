/*
 * Lists the members who held a named function.
 */
using System.Collections.Generic;

namespace RenveVan.Data
{
    public class FunctionHistory
    {
        public string Function { get; set; }
        public IList<Member> Members { get; set; }
    }
}
