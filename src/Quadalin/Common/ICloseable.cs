/*
 * Declares one event, CloseRequest, that implementers raise to ask for closing.
 */
namespace Quadalin.Common
{
    using System;

    public interface ICloseable
    {
        event EventHandler<EventArgs> CloseRequest;
    }
}
