/*
 * Contract for objects that act on an IndentedWriter with a HandlerContext.
 */
namespace App.Data.Sql {
    internal interface IHandler {
        void Handle(IndentedWriter writer, HandlerContext context);
    }
}
