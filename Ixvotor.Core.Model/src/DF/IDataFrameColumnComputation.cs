namespace Ixvotor.Core.Model.DF
{
    /// <summary>
    /// Represents a typed <see cref="DataFrameColumn"/> with methods for summary statistics.
    /// </summary>
    /// <typeparam name="T">The type of DataFrame column.</typeparam>
    public interface IDataFrameColumnComputation<T>
        where T : DataFrameColumn
    {
        /// <summary>
        /// Returns a new <see cref="DataFrameColumn"/> with the absolute value applied to each value in <paramref name="column"/>.
        /// </summary>
        T Abs(T column);

        /// <summary>
        /// Returns a new <see cref="DataFrameColumn"/> with rounded values.
        /// </summary>
        T Round(T column);

        /// <summary>
        /// Returns the maximum non-null value of the column.
        /// </summary>
        double Max(T column);

        /// <summary>
        /// Returns the minimum non-null value of the column.
        /// </summary>
        double Min(T column);

        /// <summary>
        /// Returns the computed mean of all values in the column.
        /// </summary>
        double Mean(T column);

        /// <summary>
        /// Returns the computed median of all values in the column.
        /// </summary>
        double Median(T column);

        /// <summary>
        /// Returns the computed product of all values in the column.
        /// </summary>
        double Product(T column);

        /// <summary>
        /// Returns the computed sum of all values in the column.
        /// </summary>
        double Sum(T column);
    }
}
