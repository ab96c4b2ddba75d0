using System.Windows;

namespace QuadraticEquationTutor;

public partial class App : Application;
