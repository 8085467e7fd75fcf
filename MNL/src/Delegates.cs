namespace MNL
{
    // A real function of one real variable, as integrated, bisected or fitted.
    public delegate double FunctionOfOneVariable(double x);

    // A real function of a vector of real variables, as minimized by NelderMead.
    public delegate double FunctionOfSeveralVariables(double[] x);
}
