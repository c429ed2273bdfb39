/*
 * Describes a node in a tree of numbered topics, linked up by Parent and down by PartsTopics.
 */
using System;
using System.Collections.Generic;

namespace Galvetix.Telerik.Extensions.DataObjects
{
    public class RadDocumentPartTopicDto
    {
       public RadDocumentPartTopicDto()
        {
            // Starts the child list empty so children can be added without a null check; Parent
            // stays unset.
            PartsTopics = new List<RadDocumentPartTopicDto>();
        }
        public int Id { get; set; }
        public Guid Guid { get; set; }
        public string Number { get; set; }
        public int DepthLevel { get; set; }
        public string TopicHeader { get; set; }
        public RadDocumentPartTopicDto Parent { get; set; }
        public List<RadDocumentPartTopicDto> PartsTopics { get; set; }
    }

}
