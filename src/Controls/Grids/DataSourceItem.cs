/*
 * Abstract base giving grid-bound items a Guid identity that only subclasses can set.
 */
using System;

namespace SchLibGenerationTool.Controls.Grids
{
    public abstract class DataSourceItem
    {
        
        public Guid Id { get; protected set; }
    }
}
