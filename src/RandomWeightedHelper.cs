/*
 * Picks items with probability proportional to their weights, keeping choices and weights as
 * parallel lists and caching their total.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomWeightedHelper<T>
{
    public List<T> choices;
    public List<float> weights;

    /// <summary>
    /// Recomputed only by Add and Clear. Editing the public lists directly leaves it stale.
    /// </summary>
    float sum;

    public RandomWeightedHelper()
    {
        this.choices = new List<T>();
        this.weights = new List<float>();
    }

    public void Add( T t, float weight)
    {
        this.choices.Add(t);
        this.weights.Add(weight);
        RecalculateSum();
    }

    public void Clear()
    {
        this.choices.Clear();
        this.weights.Clear();
        RecalculateSum();
    }

    public T GetRandom()
    {
        float total = 0;
        // For example, weights 1 and 3 give a sum of 4. An r below 1 picks the first item, and an
        // r from 1 up to 4 picks the second. An r of exactly 4 can fall through to choices[0].
        float r = UnityEngine.Random.Range(0f, this.sum);  
        for (int i = 0; i < this.choices.Count; i++)
        {
            T t = this.choices[i];
            float w = this.weights[i];
            total += w;
            if (r < total)
            {
                return t;
            }
        }

        // We shouldnt reach here, but just in case, return first value
        return this.choices[0];
    }

    void RecalculateSum()
    {
        this.sum = 0;
        for (int i = 0; i < this.weights.Count; i++)
        {
            this.sum += this.weights[i];
        }
    }
}
