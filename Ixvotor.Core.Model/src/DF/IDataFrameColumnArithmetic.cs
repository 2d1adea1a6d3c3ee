namespace Ixvotor.Core.Model.DF
{
    /// <summary>
    /// Represents a typed <see cref="DataFrameColumn"/> with methods for mathematical operations.
    /// </summary>
    /// <typeparam name="T">The type of DataFrame column.</typeparam>
    public interface IDataFrameColumnArithmetic <T>
        where T : DataFrameColumn
    {
        /// <summary>
        /// Adds values from <paramref name="left"/> and <paramref name="right"/> and writes the result to <paramref name="left"/>
        /// </summary>
        /// <param name="left">
        /// The left column of the add operation.
        /// Values calculated by the add operation will be written to this column.
        /// </param>
        /// <param name="right">The right column of the add operation.</param>
        /// <remarks>
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e. If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        void Add(T left, T right);

        /// <summary>
        /// Adds <paramref name="scalar"/> to each value in <paramref name="column"/> and writes the result to <paramref name="column"/>
        /// </summary>
        void Add(T column, double scalar);

        /// <summary>
        /// Adds <paramref name="scalar"/> to each value in <paramref name="column"/> and writes the result to <paramref name="column"/>
        /// </summary>
        void Add(double scalar, T column);

        /// <summary>
        /// Subtracts values from <paramref name="right"/> to <paramref name="left"/> and writes the result to <paramref name="left"/>
        /// </summary>
        /// <param name="left">
        /// The left column of the subtract operation.
        /// Values calculated by the subtract operation will be written to this column.
        /// </param>
        /// <param name="right">The right column of the subtract operation.</param>
        /// <remarks>
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e. If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        void Subtract(T left, T right);

        /// <summary>
        /// Subtracts <paramref name="scalar"/> from each value in <paramref name="column"/> and writes the result to <paramref name="column"/>
        /// </summary>
        void Subtract(T column, double scalar);

        /// <summary>
        /// Subtracts <paramref name="scalar"/> from each value in <paramref name="column"/> and writes the result to <paramref name="column"/>
        /// </summary>
        void Subtract(double scalar, T column);

        /// <summary>
        /// Multiplies values from <paramref name="left"/> and <paramref name="right"/> and writes the result to <paramref name="left"/>
        /// </summary>
        /// <param name="left">
        /// The left column of the multiply operation.
        /// Values calculated by the multiply operation will be written to this column.
        /// </param>
        /// <param name="right">The right column of the multiply operation.</param>
        /// <remarks>
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e. If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        void Multiply(T left, T right);

        /// <summary>
        /// Multiplies <paramref name="scalar"/> by each value in <paramref name="column"/> and writes the result to <paramref name="column"/>
        /// </summary>
        void Multiply(T column, double scalar);

        /// <summary>
        /// Multiplies <paramref name="scalar"/> by each value in <paramref name="column"/> and writes the result to <paramref name="column"/>
        /// </summary>
        void Multiply(double scalar, T column);

        /// <summary>
        /// Divides values from <paramref name="left"/> and <paramref name="right"/> and writes the result to <paramref name="left"/>
        /// </summary>
        /// <param name="left">
        /// The left column of the divide operation.
        /// Values calculated by the divide operation will be written to this column.
        /// </param>
        /// <param name="right">The right column of the divide operation.</param>
        /// <remarks>
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e. If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        void Divide(T left, T right);

        /// <summary>
        /// Divides each value in <paramref name="column"/> by <paramref name="scalar"/> and writes the result to <paramref name="column"/>.
        /// </summary>
        void Divide(T column, double scalar);

        /// <summary>
        /// Divides <paramref name="scalar"/> by each value in <paramref name="column"/> and writes the result to <paramref name="column"/>.
        /// </summary>
        void Divide(double scalar, T column);

        /// <summary>
        /// Divides values from <paramref name="left"/> and <paramref name="right"/> and writes the remainder to <paramref name="left"/>
        /// </summary>
        /// <param name="left">
        /// The left column of the divide operation.
        /// Values calculated by the modulus operation will be written to this column.
        /// </param>
        /// <param name="right">The right column of the modulo operation.</param>
        /// <remarks>
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e. If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        void Modulo(T left, T right);

        /// <summary>
        /// Divides each value in <paramref name="column"/> by <paramref name="scalar"/> and writes the remainder to <paramref name="column"/>
        /// </summary>
        void Modulo(T column, double scalar);

        /// <summary>
        /// Divides <paramref name="scalar"/> by each value in <paramref name="column"/> and writes the remainder to <paramref name="column"/>
        /// </summary>
        void Modulo(double scalar, T column);

        /// <summary>
        /// Compares each value in <paramref name="left"/> to the corresponding value in <paramref name="right"/>
        /// and stores the result in an <see cref="DataFrameColumn"/> of type <see cref="bool"/>.
        /// </summary>
        /// <remarks>
        /// Position 'N' in the resulting <see cref="DataFrameColumn"/> will be true if <paramref name="left"/>[N] is equal to <paramref name="right"/>[N].
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        T ElementwiseEquals(T left, T right);
        
        /// <summary>
        /// Compares each value in <paramref name="column"/> to the given <paramref name="scalar"/> value
        /// and stores the result in an <see cref="DataFrameColumn"/> of type <see cref="bool"/>.
        /// </summary>
        /// <remarks>
        /// Position 'N' in the resulting <see cref="DataFrameColumn"/> will be true if <paramref name="column"/>[N] is equal to <paramref name="scalar"/>.
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        T ElementwiseEquals(T column, double scalar);

        /// <summary>
        /// Compares each value in <paramref name="left"/> to the corresponding value in <paramref name="right"/>
        /// and stores the result in an <see cref="DataFrameColumn"/> of type <see cref="bool"/>.
        /// </summary>
        /// <remarks>
        /// Position 'N' in the resulting <see cref="DataFrameColumn"/> will be true if <paramref name="left"/>[N] is not equal to <paramref name="right"/>[N].
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        T ElementwiseNotEquals(T left, T right);
        
        /// <summary>
        /// Compares each value in <paramref name="column"/> to the given <paramref name="scalar"/> value
        /// and stores the result in an <see cref="DataFrameColumn"/> of type <see cref="bool"/>.
        /// </summary>
        /// <remarks>
        /// Position 'N' in the resulting <see cref="DataFrameColumn"/> will be true if <paramref name="column"/>[N] is not equal to <paramref name="scalar"/>.
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        T ElementwiseNotEquals(T column, double scalar);

        /// <summary>
        /// Compares each value in <paramref name="left"/> to the corresponding value in <paramref name="right"/>
        /// and stores the result in an <see cref="DataFrameColumn"/> of type <see cref="bool"/>.
        /// </summary>
        /// <remarks>
        /// Position 'N' in the resulting <see cref="DataFrameColumn"/> will be true if <paramref name="left"/>[N] is greater than or equal to <paramref name="right"/>[N].
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        T ElementwiseGreaterThanOrEqual(T left, T right);
        
        /// <summary>
        /// Compares each value in <paramref name="column"/> to the given <paramref name="scalar"/> value
        /// and stores the result in an <see cref="DataFrameColumn"/> of type <see cref="bool"/>.
        /// </summary>
        /// <remarks>
        /// Position 'N' in the resulting <see cref="DataFrameColumn"/> will be true if <paramref name="column"/>[N] is greater than or equal to <paramref name="scalar"/>.
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        T ElementwiseGreaterThanOrEqual(T column, double scalar);

        /// <summary>
        /// Compares each value in <paramref name="left"/> to the corresponding value in <paramref name="right"/>
        /// and stores the result in an <see cref="DataFrameColumn"/> of type <see cref="bool"/>.
        /// </summary>
        /// <remarks>
        /// Position 'N' in the resulting <see cref="DataFrameColumn"/> will be true if <paramref name="left"/>[N] is less than or equal to <paramref name="right"/>[N].
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        T ElementwiseLessThanOrEqual(T left, T right);
        
        /// <summary>
        /// Compares each value in <paramref name="column"/> to the given <paramref name="scalar"/> value
        /// and stores the result in an <see cref="DataFrameColumn"/> of type <see cref="bool"/>.
        /// </summary>
        /// <remarks>
        /// Position 'N' in the resulting <see cref="DataFrameColumn"/> will be true if <paramref name="column"/>[N] is less than or equal to <paramref name="scalar"/>.
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        T ElementwiseLessThanOrEqual(T column, double scalar);

        /// <summary>
        /// Compares each value in <paramref name="left"/> to the corresponding value in <paramref name="right"/>
        /// and stores the result in an <see cref="DataFrameColumn"/> of type <see cref="bool"/>.
        /// </summary>
        /// <remarks>
        /// Position 'N' in the resulting <see cref="DataFrameColumn"/> will be true if <paramref name="left"/>[N] is greater than <paramref name="right"/>[N].
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        T ElementwiseGreaterThan(T left, T right);
        
        /// <summary>
        /// Compares each value in <paramref name="column"/> to the given <paramref name="scalar"/> value
        /// and stores the result in an <see cref="DataFrameColumn"/> of type <see cref="bool"/>.
        /// </summary>
        /// <remarks>
        /// Position 'N' in the resulting <see cref="DataFrameColumn"/> will be true if <paramref name="column"/>[N] is greater than <paramref name="scalar"/>.
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        T ElementwiseGreaterThan(T column, double scalar);

        /// <summary>
        /// Compares each value in <paramref name="left"/> to the corresponding value in <paramref name="right"/>
        /// and stores the result in an <see cref="DataFrameColumn"/> of type <see cref="bool"/>.
        /// </summary>
        /// <remarks>
        /// Position 'N' in the resulting <see cref="DataFrameColumn"/> will be true if <paramref name="left"/>[N] is less than <paramref name="right"/>[N].
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        T ElementwiseLessThan(T left, T right);
        
        /// <summary>
        /// Compares each value in <paramref name="column"/> to the given <paramref name="scalar"/> value
        /// and stores the result in an <see cref="DataFrameColumn"/> of type <see cref="bool"/>.
        /// </summary>
        /// <remarks>
        /// Position 'N' in the resulting <see cref="DataFrameColumn"/> will be true if <paramref name="column"/>[N] is less than <paramref name="scalar"/>.
        /// The larger column will remain the same length after this method is called.
        /// The smaller column will by upsized with null values to match the larger.
        /// i.e If the left DataFrameColumn is longer than the right, the left DataFrameColumn will remain the same,
        /// and the right DataFrameColumn will be upsized with null values to the size of the left.
        /// </remarks>
        T ElementwiseLessThan(T column, double scalar);
    }
}
