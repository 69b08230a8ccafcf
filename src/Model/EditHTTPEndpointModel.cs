/*
 * Checks whether an HTTP endpoint name would clash with another endpoint; the currently selected
 * endpoint may keep its own name.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace ConfigEditor.Model
{
    public class EditHTTPEndpointModel : ObservableObject
    {
        public bool NameDuplicateCheck(string name, IEnumerable<HTTPEndpoint> endpoints)
        {
            // 同じ名前ならOK
            var current = endpoints.Where(x => x.IsSelected).FirstOrDefault();
            // A name equal to the selected endpoint's is accepted; with nothing selected, a null
            // name also passes here.
            if (current?.Name == name)
                return false;
            // 同じ名前が存在したらNG
            return endpoints.Any(x => x.Name == name);
        }
    }
}
