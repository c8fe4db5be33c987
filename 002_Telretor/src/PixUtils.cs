public static class PixUtils {

	private static readonly object[] bilinearWeights 				= new object[32];

	// @param factor: resize factor, e.g. 3 or 4
	// @return 2d array where first dim is (prettyFactor ** 2) and
	// 2 is [x * 0 + y * 0, x * 1 + y * 0, x * 0 + y * 1, x * 1 + y * 1]
	public static float[,] ComputeBilinearWeights(int factor) {
		float[,] weights 											= new float[factor * factor, 4];

		//OutputArray[0 * x, 0 * y]= (1 – 1/6 – 1/6 + (1/6)^2) * InputArray[0 *  x, 0 * y] <-()
		//OutputArray[1 * x, 0 * y]= 1/6 * (1 – 1/6) * InputArray[0 *  x, 0 * y] <-() + 3/6 * (1 – 1/6) * InputArray[1 *  x, 0 * y] <-(->1) + 2/6 * (1 – 1/6) * InputArray[2 *  x, 0 * y] <-(->2)

		float phaseStep 											= (float)(1.0 / factor * 0.5);
		for(int x = 0; x < factor; ++x) { // X
			float u 												= x;
			u 														= u / factor + phaseStep; // start at half step from origin
			double U0 												= 1.0f - u;
			for(int y = 0; y < factor; ++y) { // Y
				float v 											= y;
				v 													= v / factor + phaseStep; // start at half step from origin
				double V0 											= 1.0f - v;
				
				int index 											= x * factor + y;
				weights[index, /* 0 0 */ 2]							= (float)(V0 * U0); // (1 – 1/6 – 1/6 + (1/6)^2)
				weights[index, /* 1 0 */ 3]							= (float)(v * U0); // (1/6 * (1 – 1/6))
				weights[index, /* 0 1 */ 0]							= (float)(u * V0);
				weights[index, /* 1 1 */ 1]							= u * v;
			}
		}

		return weights;
	}

	public static float[,] BilinearWeights(int factor) {
		byte idx 													= LogCode((uint)factor);
		if(bilinearWeights[idx] == null) {
			bilinearWeights[idx]									= ComputeBilinearWeights(factor);
		}
		return bilinearWeights[idx] as float[,];
	}

	// #s for powers of two - 0, 1, 2, 4, 8, 16
	private static byte LogCode(uint p2) { // just for powers of two
		byte code 													= 0;
		p2															>>= 1;
		while(p2 != 0) {
			p2														>>= 1;
			++code;
		}
		return code;
	}
}
