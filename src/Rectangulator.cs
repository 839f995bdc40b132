using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Rectangulator
{
  private int width;
  private int height;
  private int total;
  private BitArray miniMap;
  private int set;
  private List<Rect> rectangles = new List<Rect>();

  public Rectangulator(int width, int height){
    this.width = width;
    this.height = height;
    total = width * height;
    miniMap = new BitArray(total);
  }

  public Rectangulator(int width, int height, BitArray filledMap){
    this.width = width;
    this.height = height;
    total = width * height;
    // The caller's BitArray is kept by reference, so Rectangulate clears the caller's bits.
    miniMap = filledMap;
    foreach(bool b in miniMap){
      if(b) set++;
    }
  }

  public List<Rect> GetRectangles(){ return rectangles; }

  /// <summary>
  /// x must lie in 0..width-1 and y in 0..height-1. Marking a cell that is already set leaves set
  /// unchanged.
  /// </summary>
  public void MarkPosition(int x, int y){ if(!miniMap[y * width + x]) set++; miniMap[y * width + x] = true; }

  // x2 and y2 are INCLUSIVE
  public Rect FindRectangleFrom(int startX, int startY){
    // Each pass grows the rectangle by one column or row, trying right, then left, up and down,
    // and stops when no side is fully set.
    int x2 = startX, y2 = startY;
    bool expanded = false;
    do{

      expanded = false;

      int length = x2 - startX + 1;
      int height = y2 - startY + 1;

      // Try expand to right
      bool expandRight = true;
      if(x2 >= width - 1)
      {
        expandRight = false;
      }
      else
      {
        for(int i = 0; i < height; i++)
        {
          // Checks the column just right of x2, walking rows y2 down to startY.
          int ind = (y2 - i) * width + x2 + 1;
          if(!miniMap[ind])
          {
            expandRight = false;
            break;
          }
        }
      }
      if(expandRight)
      {
        x2++;
        expanded = true;
      }
      else
      {
        // Try expand to left
        bool expandLeft = true;
        if(startX <= 0)
        {
          expandLeft = false;
        }
        else
        {
          for(int i = 0; i < height; i++)
          {
            int ind = (y2 - i) * width + startX - 1;
            if(!miniMap[ind])
            {
              expandLeft = false;
              break;
            }
          }
        }
        if(expandLeft)
        {
          startX--;
          expanded = true;
        }
        else
        {
          // Try expand to up
          bool expandUp = true;
          // The local height declared above shadows the field, so the grid's row count must be
          // read as this.height here.
          if(y2 >= this.height - 1)
          {
            expandUp = false;
          }
          else
          {
            for(int i = 0; i < length; i++)
            {
              int ind = (y2 + 1) * width + startX + i;
              if(!miniMap[ind])
              {
                expandUp = false;
                break;
              }
            }
          }
          if(expandUp)
          {
            y2++;
            expanded = true;
          }
          else
          {

            // Try expand to down
            bool expandDown = true;
            if(startY <= 0)
            {
              expandDown = false;
            }
            else
            {
              for(int i = 0; i < length; i++)
              {
                int ind = (startY - 1) * width + startX + i;
                if(!miniMap[ind])
                {
                  expandDown = false;
                  break;
                }
              }
            }
            if(expandDown)
            {
              startY--;
              expanded = true;
            }
          }
        }
      }

    } while(expanded);

    return new Rect(){xMin = startX, xMax = x2, yMin = startY, yMax = y2};
  }

  // This does not guarantee the minimal count of rectangles
  // This just takes the first row and expands it as far as it can,
  // trying to expand to up and down after the row can't be expanded
  // further. Then it goes to the second row and does the same.
  // This produces memory chunks that make sense, but they may not be
  // of minimal count
  public void Rectangulate(){
    while(set > 0){
      // Find first set element
      int start = 0;
      for(start = 0; start < miniMap.Length; start++){
        if(miniMap[start])
        {
          break;
        }
      }

      // If set says cells remain but none is marked, this stops the loop instead of spinning
      // forever.
      if(start >= miniMap.Length)
      {
        Debug.Log("set contained bad data");
        break;
      }

      // Row-major index. With width 5, index 12 is x 2, y 2.
      int startX = start % width, startY = start / width;

      Rect r = FindRectangleFrom(startX, startY);

      rectangles.Add(r);

      // Bounds are inclusive, so a rectangle from (2,1) to (4,1) covers 3 × 1 = 3 cells.
      set -= (Mathf.FloorToInt(r.xMax) - Mathf.FloorToInt(r.xMin) + 1) * (Mathf.FloorToInt(r.yMax) - Mathf.FloorToInt(r.yMin) + 1);

      // FloorToInt turns the float Rect bounds back into the integer cells they were built from.
      for(int X = Mathf.FloorToInt(r.xMin); X <= Mathf.FloorToInt(r.xMax); X++){
        for(int Y = Mathf.FloorToInt(r.yMin); Y <= Mathf.FloorToInt(r.yMax); Y++){
          miniMap[Y * width + X] = false;
        }
      }
    }
  }

  // In each step this tries every set cell as a start and keeps
  // the largest rectangle found.
  public void RectangulateFindMaximum(){
    while(set > 0){
      // Negative infinity lets the first candidate always replace the placeholder.
      float maxArea = float.NegativeInfinity;
      Rect bestRect = new Rect(0,0,0,0);
      for(int j = 0; j < miniMap.Length; j++){
        if(miniMap[j]){
          int startX = j % width, startY = j / width;

          Rect r = FindRectangleFrom(startX, startY);
          // Rect.width is xMax minus xMin, one less than the cell count because bounds are
          // inclusive. Strict > keeps the earliest start among equal areas.
          if((r.width + 1) * (r.height + 1) > maxArea){
            maxArea = (r.width + 1) * (r.height + 1);
            bestRect = r;
          }
        }
      }

      rectangles.Add(bestRect);
      set -= (Mathf.FloorToInt(bestRect.xMax) - Mathf.FloorToInt(bestRect.xMin) + 1) * (Mathf.FloorToInt(bestRect.yMax) - Mathf.FloorToInt(bestRect.yMin) + 1);

      for(int X = Mathf.FloorToInt(bestRect.xMin); X <= Mathf.FloorToInt(bestRect.xMax); X++){
        for(int Y = Mathf.FloorToInt(bestRect.yMin); Y <= Mathf.FloorToInt(bestRect.yMax); Y++){
          miniMap[Y * width + X] = false;
        }
      }
    }
  }
}
