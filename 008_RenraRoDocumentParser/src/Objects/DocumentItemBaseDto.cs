/*
 * Serializable base type that supplies the string Id shared by derived document objects.
 */
using System;

namespace RenraRo.DocumentParser.Objects
{
    [Serializable]
    public class DocumentItemBaseDto
    {
        public string Id { get; set; }
    }
}
