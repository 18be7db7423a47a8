using System;
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nodus.Tests
{
	/// <summary>
	/// A user's script: keeps every value a Record node is given.
	/// </summary>
	public static class Recorder
	{
		public static List<object> Values = new List<object>();

		[NFUNCTION(DisplayName = "Record")]
		public static void Record(object Value)
		{
			Values.Add(Value);
		}

		[NFUNCTION]
		public static int Add(int A, int B)
		{
			return A + B;
		}

		[NFUNCTION(MathType = MathType.N_Multiply)]
		public static int Double(int Value)
		{
			return Value * 2;
		}

		[NFUNCTION(HasMultiExecutes = true, NumExecutes = 2)]
		public static int Pick(int Choice)
		{
			return Choice;
		}

		[NFUNCTION]
		public static void Split(int Value, out int Half, ref int Total)
		{
			Half = Value / 2;
			Total += Value;
		}

		[NFUNCTION]
		public static T Create<T>() where T : new()
		{
			return new T();
		}

		[NFUNCTION(Hidden = true, HidePins = new string[] { "B" })]
		public static int Hidden(int A, int B)
		{
			return A;
		}
	}

	/// <summary>
	/// A user's script with instance members.
	/// </summary>
	public class Counter
	{
		public int Total;

		public int Speed { get; set; }

		[NFUNCTION]
		public int Increase(int By)
		{
			Total += By;
			return Total;
		}

		[NFUNCTION]
		public void Fail()
		{
			throw new InvalidOperationException();
		}

		public static Counter operator +(Counter A, Counter B)
		{
			return A;
		}
	}

	/// <summary>
	/// A user's object with an event that a graph can listen to.
	/// </summary>
	public class Emitter
	{
		[NEVENT(DisplayName = "Fired")]
		public event TickHandler Fired;

		public void Fire(float Value)
		{
			Fired?.Invoke(Value);
		}
	}

	public struct Point
	{
		public int X;
		public int Y;
	}
}

/// <summary>
/// A user's script outside any namespace.
/// </summary>
public static class GlobalScript
{
	[Nodus.NFUNCTION]
	public static void Run()
	{
	}
}
