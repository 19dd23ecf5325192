/*
 * Exception for database connection failures that wraps the underlying cause and can carry the
 * connection string involved.
 */
using System;

namespace Infrastructure.DaqService.Exceptions
{
    public class DatabaseConnectionException : Exception {
        public DatabaseConnectionException(string message, Exception innerException)
            : base(message, innerException) {
        }

        public DatabaseConnectionException(string connectionString, string message, Exception innerException)
            : base(message, innerException) {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Stays null when the two-argument constructor is used, so ConnectionString may be null.
        /// </summary>
        private readonly string connectionString;
        public string ConnectionString { get { return connectionString; } }
    }
}
