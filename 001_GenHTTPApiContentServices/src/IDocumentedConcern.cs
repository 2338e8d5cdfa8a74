namespace GenHTTP.Api.Content.Services;

/// <summary>
/// A concern that can add documentation to a service operation.
/// </summary>
public interface IDocumentedConcern : IConcern
{

    /// <summary>
    /// Adds additional documentation to the given operation.
    /// </summary>
    /// <param name="operation">The operation the documentation belongs to.</param>
    void AddDocumentation(OperationDocumentation operation);

}
