/*
 * Solves the assignment problem on a float matrix with the Munkres (Hungarian) method, picking at
 * most one column per row and one row per column so that the sum of the chosen entries is as small
 * as possible. It runs as a state machine: nextStep holds the step to run, and each step works on
 * the shared score, mask and cover arrays and then sets nextStep to its successor. RunMatcher
 * keeps calling nextStep until CreateResult fills result or the iteration cap is hit. The caller's
 * matrix is changed in place, because scoreMatrix refers to the same array.
 */
using System;
using System.Text;

using UnityEngine;

/// MunkresMatcher is a NxM score matrix optimized matcher where N > 0 and M > 0.
public class MunkresMatcher
{
    /// <summary>
    /// Values kept in maskMatrix: a starred zero belongs to the current matching, and a primed zero
    /// is a candidate found while covering.
    /// </summary>
    private const int NONE = 0;
    private const int STARRED = 1;
    private const int PRIMED = 2;
    
    private delegate void NextStepDelegate();
    
    /// <summary>
    /// Cap per row on step calls; RunMatcher stops after maxIterations * numRows calls, e.g. 150
    /// for three rows.
    /// </summary>
    private const int maxIterations = 50;
    
    private float[,] scoreMatrix;
    private int[,] maskMatrix;
    private int numRows;
    private int numCols;
    /// <summary>
    /// Cover flags, 1 for covered and 0 for uncovered, shared by several steps and cleared between
    /// phases.
    /// </summary>
    private int[] coveredRows;
    private int[] coveredCols;
    
    private int[,] path;
    private int pathStartRow;
    private int pathStartCol;
    
    private NextStepDelegate nextStep;
    
    private int[] result;
    
    private int currentIteration;
    
    public MunkresMatcher(float[,] matrix, int numRows, int numCols)
    {
        this.scoreMatrix = matrix;
        this.numRows = numRows;
        this.numCols = numCols;
        
        this.maskMatrix = new int[numRows, numCols];
        this.coveredCols = new int[numCols];
        this.coveredRows = new int[numRows];
        this.path = new int[numRows * numCols * 100, 2];
        this.nextStep = FindSmallestElementAndSubtractFromRow;
        this.result = null;
        
        this.currentIteration = 0;
    }
    
    /// Runs the Munkres algorithm and calculates the best matches. 
    /// Will run until it's successful, or until it reaches an iteration threshold.
    public int[] RunMatcher()
    {
        // Each nextStep call counts as one iteration, and null comes back if the cap is reached
        // first. Once result is set, later calls return it without running any step.
        currentIteration = 0;
        
        while (result == null && currentIteration < maxIterations * numRows)
        {
            nextStep();
            currentIteration++;
        }
        
        return result;
    }
    
    private void DebugPrint()
    {
        for (int i = 0; i < numRows; i++)
        {
            StringBuilder scoreRow = new StringBuilder();
            for (int j = 0; j < numCols; j++)
            {
                scoreRow.Append(scoreMatrix[i,j]);
                scoreRow.Append(" ");
            }
            Debug.Log(scoreRow.ToString());
        }
        for (int i = 0; i < numRows; i++)
        {
            StringBuilder maskRow = new StringBuilder();
            for (int j = 0; j < numCols; j++)
            {
                maskRow.Append(maskMatrix[i,j]);
                maskRow.Append(" ");
            }
            Debug.Log(maskRow.ToString());
        }
    }
    
    /// <summary>
    /// For each row, finds the row's minimum and subtracts it, so every row gets a zero; e.g. [3,
    /// 5, 4] becomes [0, 2, 1]. Every full assignment drops by the same total, so the best one is
    /// unchanged.
    /// </summary>
    private void FindSmallestElementAndSubtractFromRow()
    {
        for (int row = 0; row < numRows; row++)
        {
            float smallest = scoreMatrix[row, 0];
            for (int column = 0; column < numCols; column++)
            {
                if (smallest > scoreMatrix[row, column])
                {
                    smallest = scoreMatrix[row, column];
                }
            }

            for (int col = 0; col < numCols; col++)
            {
                scoreMatrix[row, col] -= smallest;
            }
        }

        nextStep = StarZerosIfNoneExistInRowAndColumn;
    }
    
    private void ClearCoveredRowsAndCols()
    {
        Array.Clear(coveredRows, 0, coveredRows.Length);
        Array.Clear(coveredCols, 0, coveredCols.Length);
    }
    
    private void ErasePrimes()
    {
        for (int i = 0; i < numRows; i++)
        {
            for (int j = 0; j < numCols; j++)
            {
                if (maskMatrix[i, j] == PRIMED)
                {
                    maskMatrix[i, j] = NONE;
                }
            }
        }
    }

    /// <summary>
    /// Stars a zero only when its row and column have no star yet. The cover flags serve as
    /// temporary markers here and are cleared afterwards, so the next step starts with nothing
    /// covered. Mathf.Approximately lets near-zero floats count as zero.
    /// </summary>
    private void StarZerosIfNoneExistInRowAndColumn()
    {
        for (int row = 0; row < numRows; row++)
        {
            for (int column = 0; column < numCols; column++)
            {
                if (Mathf.Approximately(scoreMatrix[row, column], 0))
                {
                    if (coveredRows[row] == 0 && coveredCols[column] == 0)
                    {
                        maskMatrix[row, column] = STARRED;
                        coveredRows[row] = 1;
                        coveredCols[column] = 1;
                    }
                }
            }
        }


        ClearCoveredRowsAndCols();

        nextStep = CoverStarredColumnsAndCount;
    }

    /// <summary>
    /// Covers each column that holds a star. Since each row and each column holds at most one star,
    /// the count equals the number of matched pairs. Reaching min(numRows, numCols), e.g. 3 for a
    /// 3x4 matrix, means the matching is complete.
    /// </summary>
    private void CoverStarredColumnsAndCount()
    {
        for (int row = 0; row < numRows; row++)
        {
            for (int column = 0; column < numCols; column++)
            {
                if (maskMatrix[row, column] == STARRED)
                {
                    coveredCols[column] = 1;
                }
            }
        }

        int colCount = 0;
        for (int col = 0; col < numCols; col++)
        {
            colCount += coveredCols[col];
        }

        if (colCount >= Math.Min(numRows, numCols))
        {
            nextStep = CreateResult;
        }
        else
        {
            nextStep = TryToCoverAllZeros;
        }
    }

    /// <summary>
    /// Scans row by row and returns the first zero that lies in both an uncovered row and an
    /// uncovered column, through row and column. On false, row ends at numRows.
    /// </summary>
    private bool FindAnUncoveredZero(ref int row, ref int column)
    {
        row = 0;

        while (row < numRows)
        {
            column = 0;
            while (column < numCols)
            {
                if (Mathf.Approximately(scoreMatrix[row, column], 0))
                {
                    if (coveredRows[row] == 0 && coveredCols[column] == 0)
                    {
                        return true;
                    }
                }
                column++;
            }
            row++;
        }
        return false;
    }

    private int FindColOfInRow(int mask, int row)
    {
        int col = -1;
        for (int i = 0; i < numCols; i++)
        {
            if (maskMatrix[row, i] == mask)
            {
                col = i;
                break;
            }
        }
        return col;
    }

    private int FindRowOfStarInCol(int column)
    {
        int row = -1;
        for (int i = 0; i < numRows; i++)
        {
            if (maskMatrix[i, column] == STARRED)
            {
                row = i;
                break;
            }
        }
        return row;
    }

    /// <summary>
    /// Primes uncovered zeros one after another. A prime whose row already has a star covers that
    /// row and uncovers the star's column, which can expose more zeros. A prime with no star in its
    /// row starts an augmenting path. When no uncovered zero is left, the matrix is adjusted
    /// instead.
    /// </summary>
    private void TryToCoverAllZeros()
    {
        bool done = false;
        int row = -1;
        int column = -1;
        while (!done)
        {
            if (FindAnUncoveredZero(ref row, ref column))
            {
                maskMatrix[row, column] = PRIMED;
                int starCol = FindColOfInRow(STARRED, row);
                if (starCol >= 0)
                {
                    coveredRows[row] = 1;
                    coveredCols[starCol] = 0;
                }
                else
                {
                    done = true;
                    pathStartCol = column;
                    pathStartRow = row;
                    nextStep = AugmentingPath;
                }
            }
            else
            {
                done = true;
                nextStep = ApplyMinValueToMatrix;
            }
        }
    }

    /// <summary>
    /// Flips the path: its stars are unstarred and its primes become stars. A path with k primes
    /// holds k - 1 stars, so the matching grows by one.
    /// </summary>
    private void AugmentPath(int pathCount)
    {
        for (int i = 0; i < pathCount; i++)
        {
            int r = path[i, 0];
            int c = path[i, 1];
            if (maskMatrix[r, c] == STARRED)
            {
                maskMatrix[r, c] = NONE;
            }
            else if (maskMatrix[r, c] == PRIMED)
            {
                maskMatrix[r, c] = STARRED;
            }
        }
    }

    /// <summary>
    /// Builds the alternating path from the starting prime: next the star in the same column, then
    /// the prime in that star's row, and so on until a column has no star. After the flip, covers
    /// and primes are reset and column covering runs again.
    /// </summary>
    private void AugmentingPath()
    {
        int nextRow;
        int nextCol;

        int count = 1;
        bool done = false;

        path[0, 0] = pathStartRow;
        path[0, 1] = pathStartCol;

        while (!done)
        {
            nextCol = path[count - 1, 1];
            nextRow = FindRowOfStarInCol(nextCol);
            if (nextRow >= 0)
            {
                path[count, 0] = nextRow;
                path[count, 1] = nextCol;
                count++;

                nextRow = path[count - 1, 0];
                nextCol = FindColOfInRow(PRIMED, nextRow);
                path[count, 0] = nextRow;
                path[count, 1] = nextCol;
                count++;
            }
            else
            {
                done = true;
            }
        }

        AugmentPath(count);
        ClearCoveredRowsAndCols();
        ErasePrimes();

        nextStep = CoverStarredColumnsAndCount;
    }

    /// <summary>
    /// Smallest entry lying in an uncovered row and column; float.MaxValue if every cell is
    /// covered.
    /// </summary>
    private float FindMinUncoveredValue()
    {
        float min = float.MaxValue;
        for (int column = 0; column < numCols; column++)
        {
            for (int row = 0; row < numRows; row++)
            {
                if ((scoreMatrix[row, column] < min) && (coveredRows[row] == 0 && coveredCols[column] == 0))
                {
                    min = scoreMatrix[row, column];
                }
            }
        }
        return min;
    }

    /// <summary>
    /// Adds the minimum to each cell of covered rows and subtracts it from each cell of uncovered
    /// columns. With min = 2, a fully uncovered cell drops by 2 and can become a new zero, and a
    /// cell covered twice rises by 2. A cell covered only once keeps its value, so starred zeros
    /// stay zero.
    /// </summary>
    private void ApplyMinValueToMatrix()
    {
        float minValue = FindMinUncoveredValue();

        for (int row = 0; row < numRows; row++)
        {
            for (int column = 0; column < numCols; column++)
            {
                if (coveredRows[row] == 1)
                {
                    scoreMatrix[row, column] += minValue;
                }

                if (coveredCols[column] == 0)
                {
                    scoreMatrix[row, column] -= minValue;
                }
            }
        }

        nextStep = TryToCoverAllZeros;
    }

    /// <summary>
    /// Maps each row to the column of its star; a row without a star keeps the array default of 0.
    /// </summary>
    private void CreateResult()
    {
        result = new int[numRows];
        for (int r = 0; r < numRows; r++)
        {
            for (int c = 0; c < numCols; c++)
            {
                if (maskMatrix[r, c] == STARRED)
                {
                    result[r] = c;
                }
            }
        }
    }
}
