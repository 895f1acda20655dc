/*
 * Result envelope for HTTP operations: a status, optional text and bytes, and a typed payload in
 * the generic subclass.
 */
namespace ToolWear.Models.Entities
{
    public class OperationResponse<T> : OperationResponse
    {
        public T ResponseObject { get; set; }
    }

    public class OperationResponse
    {
        /// <summary>
        /// If Status is never set, it reads as NotFound, the enum's zero value.
        /// </summary>
        public ResponseStatus Status { get; set; }

        public string Response { get; set; }

        public byte[] IOStream { get; set; }
    }
}
