// params: Step=0,0 BlurAmount=4
void main()
{
   vec4 sum = vec4(0.0);
   float total = 0.0;
   for (int i = -7; i <= 7; i++)
   {
      float f = float(i);
      float w = exp(-(f * f) / (2.0 * BlurAmount * BlurAmount));
      sum += texture2D(ps_s0, vTexCoord0.xy + Step * f) * w;
      total += w;
   }
   gl_FragColor = sum / total;
}
