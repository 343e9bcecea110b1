/*
 * Static entry point: Init builds shared Recognition and Dish clients from one base address, and
 * both properties stay null until Init runs.
 */
using Fenlavio.Services;
using System;

namespace Fenlavio
{
    public class FenlavioAI
    {
        public static Recognition Recognition { get; set; }
        public static Dish Dish { get; set; }
        public static void Init(string baseUri)
        {
            Recognition = new Recognition(baseUri);
            Dish = new Dish(baseUri);
        }
    }

    public class FenlavioAIException : Exception
    {
        public FenlavioAIException(string message) : base(message) { }
    }
}
