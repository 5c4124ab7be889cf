using Microsoft.AspNetCore.Mvc;

namespace RenraRa.AllaBex.ServiceModel.ErrorHandling
{
    /// <summary>
    /// Methods for simplifying the handling of the <see cref="ProblemDetails"/> situation
    /// </summary>
    public static class ProblemDetailsExtensions
    {
        /// <summary>
        /// Set custome error details
        /// </summary>
        /// <param name="problem">Standardized format for specifying errors in Http API responses</param>
        /// <param name="code">The error code.</param>
        /// <param name="message">The error message.</param>
        /// <returns>The details of the error</returns>
        public static ProblemDetails SetError(this ProblemDetails problem, string code, string message) => 
            problem.SetError(new Error(code, message));

        /// <summary>
        /// Set custome error details
        /// </summary>
        /// <typeparam name="TError">Type of Error object</typeparam>
        /// <param name="problem">Standardized format for specifying errors in Http API responses</param>
        /// <param name="error">An implementation of error</param>
        /// <returns>The details of the error</returns>
        public static ProblemDetails SetError<TError>(this ProblemDetails problem, TError error)
        {
            // The list is matched by its exact runtime type. If "errors" already holds a list of
            // another element type, the lookup yields null and the Add below throws because the
            // key exists. So error types must not be mixed on one problem.
            var errors = problem.GetExtension<List<TError>>("errors");
            if (errors is null)
            {
                errors = new List<TError>();
                problem.Extensions.Add("errors", errors);
            }
            // Appends to the stored list itself, so repeated calls accumulate under the single
            // "errors" key.
            errors.Add(error);
            return problem;
        }

        /// <summary>
        /// Getting a specific extension item.
        /// </summary>
        /// <typeparam name="T">Generic type.</typeparam>
        /// <param name="problem">Standardized format for specifying errors in Http API responses</param>
        /// <param name="key">The key to find in the problem details.</param>
        /// <returns>The value under the key, null if not found</returns>
        public static T? GetExtension<T>(this ProblemDetails problem, string key) where T : class
        {
            if (problem.Extensions.TryGetValue(key, out var @object))
            {
                // A value of another type yields null, the same as a missing key.
                return @object as T;
            }

            return default;
        }
    }
}
