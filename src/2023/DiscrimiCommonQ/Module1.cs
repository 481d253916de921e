/*
 * Supplies numeric helpers: a xorshift random generator whose 32-bit state lives in unmanaged
 * memory, a Jacobi eigen-solver for symmetric matrices, and commonQ, which builds the covariance
 * matrix of one variable's category indicators and takes its leading eigenvector as the category
 * values. Generator calls go create first, then uniform on that pointer as often as needed, then
 * delete once on it. commonQ depends on jacobi for its result.
 */
using System;
using System.Runtime.InteropServices;

namespace TwoStepQ2
{
    public static unsafe class Module1
    {
        /// <summary>
        /// Holds a pointer from create for shared use; it is null until assigned.
        /// </summary>
        public static uint* randState;

        public static uint* create()
        {
            uint* p = (uint*)Marshal.AllocHGlobal(sizeof(uint));
            *p = (uint)DateTime.Now.Ticks | 1u;
            return p;
        }

        public static double uniform(uint* p)
        {
            uint x = *p;
            // Shifts 13, 17 and 5 form the xorshift32 step, and the state is written back so the
            // next call continues the sequence.
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            *p = x;
            // Dividing by 2^32 gives a value in [0, 1); 0 itself never appears because the state
            // stays nonzero.
            return x / 4294967296.0;
        }

        public static void delete(void* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        // Jacobi's method on the symmetric matrix a, which it destroys: val gets the
        // eigenvalues, largest first, and vec[k] the unit eigenvector of val[k].
        public static void jacobi(double[][] a, double[] val, double[][] vec)
        {
            int n = val.Length;
            double[][] v = new double[n][];
            // norm is the squared Frobenius norm of a, the reference for the convergence test.
            double norm = 0.0;
            for (int i = 0; i < n; i++)
            {
                v[i] = new double[n];
                v[i][i] = 1.0;
                for (int j = 0; j < n; j++)
                {
                    norm += a[i][j] * a[i][j];
                }
            }
            for (int sweep = 0; sweep < 100; sweep++)
            {
                double off = 0.0;
                for (int i = 0; i < n; i++)
                {
                    for (int j = i + 1; j < n; j++)
                    {
                        off += a[i][j] * a[i][j];
                    }
                }
                // Stops once the off-diagonal mass is negligible next to the whole matrix, or
                // after 100 sweeps; an all-zero matrix stops at once.
                if (off <= norm * 1e-30)
                {
                    break;
                }
                for (int p = 0; p < n - 1; p++)
                {
                    for (int q = p + 1; q < n; q++)
                    {
                        // Skipping zero entries avoids a division by zero in theta.
                        if (a[p][q] == 0.0)
                        {
                            continue;
                        }
                        double theta = (a[q][q] - a[p][p]) / (2.0 * a[p][q]);
                        // t is the smaller-magnitude root of t^2 + 2 theta t - 1 = 0, which keeps
                        // the rotation angle within 45 degrees and the update numerically stable.
                        double t = 1.0 / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1.0));
                        if (theta < 0.0)
                        {
                            t = -t;
                        }
                        double c = 1.0 / Math.Sqrt(t * t + 1.0);
                        double s = t * c;
                        // The column update followed by the row update applies the rotation on
                        // both sides, zeroing a[p][q]; v accumulates the rotations, so its columns
                        // become the eigenvectors.
                        for (int k = 0; k < n; k++)
                        {
                            double akp = a[k][p];
                            a[k][p] = c * akp - s * a[k][q];
                            a[k][q] = s * akp + c * a[k][q];
                            double vkp = v[k][p];
                            v[k][p] = c * vkp - s * v[k][q];
                            v[k][q] = s * vkp + c * v[k][q];
                        }
                        for (int k = 0; k < n; k++)
                        {
                            double apk = a[p][k];
                            a[p][k] = c * apk - s * a[q][k];
                            a[q][k] = s * apk + c * a[q][k];
                        }
                    }
                }
            }
            bool[] used = new bool[n];
            // Selection sort by descending diagonal: diagonals {0, 0.375} give val {0.375, 0},
            // taking index 1 and then index 0.
            for (int k = 0; k < n; k++)
            {
                int best = -1;
                for (int i = 0; i < n; i++)
                {
                    if (!used[i] && (best < 0 || a[i][i] > a[best][best]))
                    {
                        best = i;
                    }
                }
                used[best] = true;
                val[k] = a[best][best];
                vec[k] = new double[n];
                for (int i = 0; i < n; i++)
                {
                    vec[k][i] = v[i][best];
                }
            }
        }

        // Step 1: the common quantification of one variable whose categories have the shares p.
        public static double[] commonQ(double[] p)
        {
            int n = p.Length;
            double[][] c = new double[n][];
            for (int k = 0; k < n; k++)
            {
                c[k] = new double[n];
                for (int l = 0; l < n; l++)
                {
                    // c = diag(p) - p p^T; for p = {0.25, 0.75} this is [[0.1875, -0.1875],
                    // [-0.1875, 0.1875]], with eigenvalues 0.375 and 0, so vec[0] is ±(0.707107,
                    // -0.707107).
                    c[k][l] = -p[k] * p[l];
                }
                c[k][k] += p[k];
            }
            double[] val = new double[n];
            double[][] vec = new double[n][];
            jacobi(c, val, vec);
            // The sign of the returned vector is whatever the rotations produce, so callers must
            // not rely on it.
            return vec[0];
        }
    }
}
